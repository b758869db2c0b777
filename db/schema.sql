-- The shop's catalogue database (PostgreSQL). Loaded by run.sh as the owner role "shop".
DROP TABLE IF EXISTS review, recently_viewed, wishlist, related_product, product_topic, product_category, product_format, product, topic, category, format;

CREATE TABLE format (formatid int PRIMARY KEY, name text NOT NULL);
CREATE TABLE category (categoryid int PRIMARY KEY, name text NOT NULL);
CREATE TABLE topic (topicid int PRIMARY KEY, name text NOT NULL);

CREATE TABLE product (
    productid bigint PRIMARY KEY,
    name citext NOT NULL,
    subsystem text NOT NULL,
    description text,
    price numeric(10,2) NOT NULL,
    memberprice numeric(10,2) NOT NULL,
    minlistprice numeric(10,2) NOT NULL,
    maxlistprice numeric(10,2) NOT NULL,
    minmemberprice numeric(10,2) NOT NULL,
    maxmemberprice numeric(10,2) NOT NULL,
    stockavailable int NOT NULL DEFAULT 0,
    inventoried boolean NOT NULL DEFAULT false,
    backorderavailable boolean NOT NULL DEFAULT true,
    ismemberonly boolean NOT NULL DEFAULT false,
    discontinued boolean NOT NULL DEFAULT false,
    featured boolean NOT NULL DEFAULT false,
    parentproductid bigint REFERENCES product,
    productimage text,
    title_content text,
    keywords_content text,
    description_content text
);

CREATE TABLE product_format (productid bigint REFERENCES product, formatid int REFERENCES format, PRIMARY KEY (productid, formatid));
CREATE TABLE product_category (productid bigint REFERENCES product, categoryid int REFERENCES category, PRIMARY KEY (productid, categoryid));
CREATE TABLE product_topic (productid bigint REFERENCES product, topicid int REFERENCES topic, PRIMARY KEY (productid, topicid));
CREATE TABLE related_product (productid bigint REFERENCES product, relatedid bigint REFERENCES product, PRIMARY KEY (productid, relatedid));

CREATE TABLE wishlist (
    customerid text NOT NULL,
    productid bigint NOT NULL REFERENCES product,
    addedfrom int NOT NULL DEFAULT 0,
    added timestamp NOT NULL DEFAULT clock_timestamp(),
    PRIMARY KEY (customerid, productid)
);

CREATE TABLE recently_viewed (
    ipaddress text NOT NULL,
    productid bigint NOT NULL REFERENCES product,
    viewed timestamp NOT NULL DEFAULT clock_timestamp()
);

CREATE TABLE review (
    reviewid bigserial PRIMARY KEY,
    productid bigint NOT NULL REFERENCES product,
    mastercustomerid text,
    customername text,
    comments text,
    starrating smallint NOT NULL,
    createddate timestamp NOT NULL DEFAULT clock_timestamp(),
    flagcount int NOT NULL DEFAULT 0
);
