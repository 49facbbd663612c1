-- The order-tracking tables of the DorleNix WordPress site (another application's): one order
-- whose status is not yet sent, with its mobile (field 12) and a second mobile (field 16).
DROP TABLE IF EXISTS wp_ewd_otp_orders, wp_ewd_otp_order_statuses, wp_ewd_otp_fields_meta;
CREATE TABLE wp_ewd_otp_orders (Order_ID INT PRIMARY KEY, Order_Name VARCHAR(100), Order_Number VARCHAR(50));
CREATE TABLE wp_ewd_otp_order_statuses (Order_Status_ID INT PRIMARY KEY, Order_ID INT, Order_Status VARCHAR(100), Order_Location VARCHAR(100), IsSent INT);
CREATE TABLE wp_ewd_otp_fields_meta (Order_ID INT, Field_ID INT, Meta_Value VARCHAR(100));
INSERT INTO wp_ewd_otp_orders VALUES (1, 'Parcel', 'CG-5001');
INSERT INTO wp_ewd_otp_order_statuses VALUES (1, 1, 'Dispatched', 'Pune Hub', 0), (2, 1, 'Booked', 'Mumbai', 1);
INSERT INTO wp_ewd_otp_fields_meta VALUES (1, 12, '9811111111'), (1, 16, '9822222222');
