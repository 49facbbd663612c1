-- The retail-audit WordPress site's tables (another application's), the plainest that
-- EmailSync_MYSql reads, with two stores' posts in Pune.
DROP TABLE IF EXISTS tblemail, wp_emaildata, wp_posts, wp_users, wp_terms, wp_term_taxonomy, wp_term_relationships, wp_termmeta, wp_postmeta;
CREATE TABLE tblemail (id INT AUTO_INCREMENT PRIMARY KEY, posttitle VARCHAR(100), city VARCHAR(200), product VARCHAR(100),
  merchandiser VARCHAR(100), description TEXT, from_date VARCHAR(10), to_date VARCHAR(10), group_id INT, status VARCHAR(1));
CREATE TABLE wp_emaildata (id INT PRIMARY KEY, toemails TEXT, ccemails TEXT);
CREATE TABLE wp_posts (ID INT PRIMARY KEY, post_author INT, post_name VARCHAR(200), post_date DATETIME, post_content TEXT,
  post_title VARCHAR(200), post_type VARCHAR(20), post_status VARCHAR(20));
CREATE TABLE wp_users (ID INT PRIMARY KEY, display_name VARCHAR(100));
CREATE TABLE wp_terms (term_id INT PRIMARY KEY, name VARCHAR(100));
CREATE TABLE wp_term_taxonomy (term_taxonomy_id INT PRIMARY KEY, term_id INT, taxonomy VARCHAR(50));
CREATE TABLE wp_term_relationships (object_id INT, term_taxonomy_id INT);
CREATE TABLE wp_termmeta (term_id INT, meta_key VARCHAR(100), meta_value VARCHAR(100));
CREATE TABLE wp_postmeta (meta_id INT AUTO_INCREMENT PRIMARY KEY, post_id INT, meta_key VARCHAR(100), meta_value VARCHAR(200));

INSERT INTO wp_users VALUES (7, 'Asha Merch');
INSERT INTO wp_terms VALUES (1, 'Pune'), (2, 'Nagpur'), (10, 'Fresh Mart'), (11, 'City Stores');
-- As on a real site, the taxonomy ids are not the term ids.
INSERT INTO wp_term_taxonomy VALUES (21, 1, 'category'), (22, 2, 'category'), (30, 10, 'store-list'), (31, 11, 'store-list');
INSERT INTO wp_termmeta VALUES (10, 'wpcf-store-code', 'FM-01'), (11, 'wpcf-store-code', 'CS-02');
-- Posts 100 (Fresh Mart, "Any Other") and 101 (City Stores, "Routine Visit"), each with a photo.
INSERT INTO wp_posts VALUES
  (100, 7, 'fresh-mart-visit', '2026-03-02 10:15:00', 'Shelf <b>blocked</b>', 'Any Other', 'post', 'publish'),
  (101, 7, 'city-stores-visit', '2026-03-03 11:30:00', 'All fine', 'Routine Visit', 'post', 'publish'),
  (200, 7, 'photo-100', '2026-03-02 10:15:00', '', 'photo', 'attachment', 'inherit'),
  (201, 7, 'photo-101', '2026-03-03 11:30:00', '', 'photo', 'attachment', 'inherit');
INSERT INTO wp_term_relationships VALUES (100, 21), (100, 30), (101, 21), (101, 31);
INSERT INTO wp_postmeta (post_id, meta_key, meta_value) VALUES
  (100, '_thumbnail_id', '200'), (200, '_wp_attached_file', '2026/03/photo-100.jpg'),
  (101, '_thumbnail_id', '201'), (201, '_wp_attached_file', '2026/03/photo-101.jpg');
INSERT INTO wp_emaildata VALUES (1, 'head@client.example; area@client.example', 'audit@client.example'), (2, 'not an address', '');
