-- Seed data: the seven categories of src/Models/Category.cs, a few formats and topics, a small catalogue.
INSERT INTO format VALUES (1, 'Brochure'), (2, 'Book'), (3, 'Poster'), (4, 'Digital Download');
INSERT INTO category VALUES (1, 'Community Outreach'), (2, 'Patient Education'), (3, 'Practice Displays'), (4, 'Study Materials'),
    (5, 'Coding'), (6, 'Practice Management'), (7, 'Research & Information');
INSERT INTO topic VALUES (1, 'Cardiology'), (2, 'Diabetes'), (3, 'Nutrition'), (4, 'General Practice');

INSERT INTO product (productid, name, subsystem, description, price, memberprice, minlistprice, maxlistprice, minmemberprice, maxmemberprice,
    stockavailable, inventoried, backorderavailable, ismemberonly, discontinued, featured, parentproductid, productimage, title_content, keywords_content, description_content) VALUES
(1001, 'Heart Health Brochure', 'PUB', 'A brochure on keeping a healthy heart.', 25.00, 20.00, 20.00, 30.00, 15.00, 25.00, 500, true, true, false, false, true, NULL, '/Content/images/1001.jpg', 'Heart Health Brochure | Shop', 'heart, health, brochure', 'Patient brochure on heart health.'),
(1002, 'Diabetes Patient Guide', 'PUB', 'A guide for patients living with diabetes.', 40.00, 32.00, 35.00, 45.00, 28.00, 36.00, 200, true, true, false, false, true, NULL, '/Content/images/1002.jpg', 'Diabetes Patient Guide | Shop', 'diabetes, guide', 'A guide for patients with diabetes.'),
(1003, 'Exam Room Poster Set', 'PUB', 'Three posters for the exam room.', 60.00, 50.00, 60.00, 60.00, 50.00, 50.00, 1000, false, true, false, false, false, NULL, '/Content/images/1003.jpg', 'Exam Room Poster Set', 'poster, exam room', 'Posters for the exam room.'),
(1004, 'Board Review Study Book', 'EDU', 'Questions and answers for the board exam.', 120.00, 95.00, 120.00, 120.00, 95.00, 95.00, 1000, false, true, false, false, false, NULL, '/Content/images/1004.jpg', 'Board Review Study Book', 'board, review, study', 'Study book for the board exam.'),
(1005, 'Coding Handbook 2026', 'EDU', 'The coding handbook as a download.', 80.00, 64.00, 80.00, 80.00, 64.00, 64.00, 1000, false, true, false, false, false, NULL, '/Content/images/1005.jpg', 'Coding Handbook 2026', 'coding, handbook', 'Coding handbook, digital edition.'),
(1006, 'Practice Management Toolkit', 'PUB', 'Forms and checklists for running a practice.', 150.00, 110.00, 150.00, 150.00, 110.00, 110.00, 1000, false, true, true, false, false, NULL, '/Content/images/1006.jpg', 'Practice Management Toolkit', 'practice, management', 'Toolkit for members.'),
(1007, 'Research Digest', 'PUB', 'A digest of this year''s research.', 30.00, 0.00, 30.00, 30.00, 0.00, 0.00, 1000, false, true, false, false, false, NULL, '/Content/images/1007.jpg', 'Research Digest', 'research, digest', 'Research digest, digital edition.'),
(1008, 'Limited Edition Anatomy Chart', 'PUB', 'A framed anatomy chart, few left.', 90.00, 75.00, 90.00, 90.00, 75.00, 75.00, 3, true, false, false, false, false, NULL, '/Content/images/1008.jpg', 'Limited Edition Anatomy Chart', 'anatomy, chart', 'Framed anatomy chart.'),
(1009, 'Retired Nutrition Leaflet', 'PUB', 'A leaflet no longer printed.', 5.00, 4.00, 5.00, 5.00, 4.00, 4.00, 1000, false, true, false, true, false, NULL, '/Content/images/1009.jpg', 'Retired Nutrition Leaflet', 'nutrition, leaflet', 'Discontinued nutrition leaflet.'),
(1010, 'Patient Education Bundle', 'PUB', 'Patient handouts in two languages.', 45.00, 36.00, 45.00, 55.00, 36.00, 44.00, 1000, false, true, false, false, false, NULL, '/Content/images/1010.jpg', 'Patient Education Bundle', 'patient, handouts', 'Patient handouts, English or Spanish.'),
(1013, 'Internal Staff Manual', 'INT', 'For staff only; not in the shop.', 10.00, 10.00, 10.00, 10.00, 10.00, 10.00, 1000, false, true, false, false, false, NULL, '/Content/images/1013.jpg', 'Internal Staff Manual', 'staff', 'Internal manual.'),
(2830599, 'Flu Season Poster', 'PUB', 'A poster for the flu season.', 15.00, 12.00, 15.00, 15.00, 12.00, 12.00, 1000, false, true, false, false, false, NULL, '/Content/images/2830599.jpg', 'Flu Season Poster', 'flu, poster', 'Flu season poster.');

INSERT INTO product (productid, name, subsystem, description, price, memberprice, minlistprice, maxlistprice, minmemberprice, maxmemberprice, parentproductid, productimage) VALUES
(1011, 'Patient Education Bundle - English', 'PUB', 'English handouts.', 45.00, 36.00, 45.00, 45.00, 36.00, 36.00, 1010, '/Content/images/1011.jpg'),
(1012, 'Patient Education Bundle - Spanish', 'PUB', 'Spanish handouts.', 55.00, 44.00, 55.00, 55.00, 44.00, 44.00, 1010, '/Content/images/1012.jpg');

INSERT INTO product_format VALUES (1001, 1), (1002, 2), (1003, 3), (1004, 2), (1005, 4), (1006, 2), (1007, 4), (1008, 3), (1009, 1), (1010, 1), (1011, 1), (1012, 1), (1013, 2), (2830599, 3);
INSERT INTO product_category VALUES (1001, 1), (1002, 2), (1003, 3), (1004, 4), (1005, 5), (1006, 6), (1007, 7), (1008, 3), (1009, 2), (1010, 2), (1011, 2), (1012, 2), (1013, 6), (2830599, 1);
INSERT INTO product_topic VALUES (1001, 1), (1002, 2), (1003, 4), (1004, 4), (1005, 4), (1006, 4), (1007, 1), (1008, 4), (1009, 3), (1010, 3), (1011, 3), (1012, 3), (1013, 4), (2830599, 4);
INSERT INTO related_product VALUES (1001, 1002), (1001, 2830599), (1002, 1001), (1002, 1009);

INSERT INTO review (productid, mastercustomerid, customername, comments, starrating, createddate) VALUES
(2830599, '000100', 'Ann Smith', 'Bright and clear.', 5, '2026-01-10'),
(2830599, '000200', 'Bob Jones', 'Good, but small.', 3, '2026-02-10'),
(1001, '000100', 'Ann Smith', 'Patients like it.', 4, '2026-03-01');
