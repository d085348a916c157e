-- The online database. Idempotent: safe to apply to a database that already has it.

-- Master data that no operation writes.
CREATE TABLE IF NOT EXISTS location (location_key serial PRIMARY KEY, location_name text, service_url text);
CREATE TABLE IF NOT EXISTS main_group (main_group_key serial PRIMARY KEY, main_group_name text);
CREATE TABLE IF NOT EXISTS sub_group (sub_group_key serial PRIMARY KEY, main_group_key int, sub_group_name text, icon_name text);
CREATE TABLE IF NOT EXISTS sub_segment (sub_segment_key serial PRIMARY KEY, sub_group_key int, sub_segment_name text);
CREATE TABLE IF NOT EXISTS product (
    prod_key serial PRIMARY KEY, sub_segment_key int, product_name text, product_code text, barcode text,
    price numeric NOT NULL DEFAULT 0, image_url text, note text, is_modifier boolean NOT NULL DEFAULT false, category_name text);
-- A product is on a location's menu when it has a stock row there.
CREATE TABLE IF NOT EXISTS stock (location_key int, prod_key int, on_hand_qty numeric NOT NULL DEFAULT 0, PRIMARY KEY (location_key, prod_key));
CREATE TABLE IF NOT EXISTS day_menu (
    location_key int, prod_key int, month date, posted boolean NOT NULL DEFAULT false, all_day boolean NOT NULL DEFAULT false,
    date1 boolean NOT NULL DEFAULT false, date2 boolean NOT NULL DEFAULT false, date3 boolean NOT NULL DEFAULT false,
    date4 boolean NOT NULL DEFAULT false, date5 boolean NOT NULL DEFAULT false, date6 boolean NOT NULL DEFAULT false,
    date7 boolean NOT NULL DEFAULT false, date8 boolean NOT NULL DEFAULT false, date9 boolean NOT NULL DEFAULT false,
    date10 boolean NOT NULL DEFAULT false, date11 boolean NOT NULL DEFAULT false, date12 boolean NOT NULL DEFAULT false,
    date13 boolean NOT NULL DEFAULT false, date14 boolean NOT NULL DEFAULT false, date15 boolean NOT NULL DEFAULT false,
    date16 boolean NOT NULL DEFAULT false, date17 boolean NOT NULL DEFAULT false, date18 boolean NOT NULL DEFAULT false,
    date19 boolean NOT NULL DEFAULT false, date20 boolean NOT NULL DEFAULT false, date21 boolean NOT NULL DEFAULT false,
    date22 boolean NOT NULL DEFAULT false, date23 boolean NOT NULL DEFAULT false, date24 boolean NOT NULL DEFAULT false,
    date25 boolean NOT NULL DEFAULT false, date26 boolean NOT NULL DEFAULT false, date27 boolean NOT NULL DEFAULT false,
    date28 boolean NOT NULL DEFAULT false, date29 boolean NOT NULL DEFAULT false, date30 boolean NOT NULL DEFAULT false,
    date31 boolean NOT NULL DEFAULT false);
CREATE TABLE IF NOT EXISTS licence (branch_software_code text PRIMARY KEY, is_active boolean NOT NULL DEFAULT false, expiry_date date, version text);
CREATE TABLE IF NOT EXISTS ticket (barcode text PRIMARY KEY, valid_from timestamp, valid_to timestamp);
CREATE TABLE IF NOT EXISTS waiver (waiver_key serial PRIMARY KEY, customer_key int, expiry_date date);
CREATE TABLE IF NOT EXISTS approver (email text PRIMARY KEY, user_id uuid, company_prefix text);
CREATE TABLE IF NOT EXISTS pin (
    pin_key serial PRIMARY KEY, product_code text, pin_number text, expiry_date date, transaction_number text, sold_at timestamp);

-- Customers. A student is a customer with a parent_key; its school is a location (school_key).
CREATE TABLE IF NOT EXISTS customer (
    customer_key serial PRIMARY KEY, first_name text, last_name text, gender text, mobile_no text, landline text,
    email text, code text, parent_key int, school_key int, grade_name text, class_name text, relation_desc text,
    date_of_birth date, allergies text, daily_limit numeric, loyalty_multiplier numeric NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS address (
    address_key serial PRIMARY KEY, customer_key int, building_name text, floor_no text, apartment_no text,
    street_name text, land_mark text, area text, city text, country text, remarks text, gps_coordinate text);
CREATE TABLE IF NOT EXISTS customer_location (customer_key int, location_key int, PRIMARY KEY (customer_key, location_key));

-- Orders of every source (online, delivery, Grubtech, bulk); a bulk day order has its bulk order as parent.
CREATE SEQUENCE IF NOT EXISTS bill_serial_no_seq;
CREATE TABLE IF NOT EXISTS orders (
    order_key serial PRIMARY KEY, order_ref text, parent_order_key int,
    bill_serial_no text NOT NULL DEFAULT ('BS' || nextval('bill_serial_no_seq')),
    location_key int, customer_key int, address_key int, source text, status text, remarks text, order_by text,
    delivery_date date, bill_amount numeric NOT NULL DEFAULT 0, bill_disc_amount numeric NOT NULL DEFAULT 0,
    delivery_charge numeric NOT NULL DEFAULT 0, driver_name text, delivery_start text, delivery_end text,
    closed_by text, bill_end text, status_note text, created_at timestamp NOT NULL DEFAULT now());
CREATE INDEX IF NOT EXISTS orders_order_ref ON orders (order_ref);
CREATE TABLE IF NOT EXISTS order_line (
    order_key int, serial_no int, product_barcode text, modifier_caption text, price numeric, quantity numeric,
    disc_amount numeric, vat_amount numeric, amount numeric, remarks text);
CREATE TABLE IF NOT EXISTS order_payment (order_key int, payment_type int, amount numeric, credit_card_type int, credit_card_remarks text);
CREATE TABLE IF NOT EXISTS order_other (order_key int, other_key int, name text, amount numeric, vat_amount numeric);

-- Loyalty rows carry signed points; the balance is their sum.
CREATE TABLE IF NOT EXISTS loyalty (
    loyalty_key serial PRIMARY KEY, customer_key int, point numeric NOT NULL, type text, amount numeric,
    trans_hdr_key text, order_key int, discount_code text, created_at timestamp NOT NULL DEFAULT now());

CREATE SEQUENCE IF NOT EXISTS gift_voucher_no_seq;
CREATE TABLE IF NOT EXISTS voucher (
    voucher_serial_no text PRIMARY KEY, bill_serial_no text, amount numeric, created_date timestamp,
    valid_date timestamp, used_date timestamp, trans_hdr_id text, gv_type_key int, is_gift_bf boolean NOT NULL DEFAULT false);

CREATE SEQUENCE IF NOT EXISTS payment_ref_seq;
CREATE TABLE IF NOT EXISTS payment_history (
    payment_key serial PRIMARY KEY, ref_number text NOT NULL DEFAULT ('PAY' || nextval('payment_ref_seq')),
    trans_date_time timestamp, parent_key int, customer_key int, school_key int, amount numeric,
    acknowledged boolean NOT NULL DEFAULT false);

CREATE TABLE IF NOT EXISTS device_token (email text, device_token text, PRIMARY KEY (email, device_token));

CREATE TABLE IF NOT EXISTS approval (
    approval_id serial PRIMARY KEY, request_id text UNIQUE, request_type text, action_scope text,
    source_document_id text, branch_name text, requested_by text, total_amount numeric, reason_text text,
    approval_status text, company_prefix text, created_at timestamp NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS approval_approver (approval_id int, email text, user_id uuid);
CREATE TABLE IF NOT EXISTS approval_line (
    detail_id serial PRIMARY KEY, approval_id int, source_line_id text, product_key int, product_name text,
    barcode text, quantity numeric, unit_price numeric, action_amount numeric, discount_amount numeric,
    decision_status text NOT NULL DEFAULT 'Pending', decision_reason text);

CREATE TABLE IF NOT EXISTS lts_details (
    company_code text, app_id text, branch_code text, workstation_no text, serial_no text, computer_name text,
    expiry_date timestamp, terminal_no text, updated_at timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (company_code, app_id, branch_code, workstation_no));

CREATE SEQUENCE IF NOT EXISTS pin_transaction_no_seq;

CREATE TABLE IF NOT EXISTS service_log (
    log_key serial PRIMARY KEY, operation text, result_code text, error text, logged_at timestamp NOT NULL DEFAULT now());
