-- Stand-in for the SQL Server dashboard and branch databases: the dbo tables that the Enterprise
-- Dine-In queries read, in PostgreSQL (the TDS stand-in hands every query there). Idempotent.
CREATE SCHEMA IF NOT EXISTS dbo;

-- Dashboard: one location table a company, named after its prefix, for example
--   CREATE TABLE dbo."db_inv_location_PDTTEST" (inv_loc_key int, inv_loc_name text, constring text);
-- where constring is the branch connection string, encrypted as BDO.Utility.Utility.Decrypt reads it.

-- Branch.
CREATE TABLE IF NOT EXISTS dbo.trn_active_table (hdr_key int, "tableIndex" int, "Table_desc" text, "sectionID" int, pre_bill int);
CREATE TABLE IF NOT EXISTS dbo.trn_bill_header (
    bill_hdr_key int PRIMARY KEY, bill_no text, bill_serial_no text, opened_by text, bill_start_datetime timestamp,
    bill_paid_amt numeric, bill_remarks text);
CREATE TABLE IF NOT EXISTS dbo.trn_bill_details (
    bill_hdr_key int, bill_dtl_row_id int, prod_key int, prod_uom_key int, modifier_caption text, qty numeric,
    selling_price numeric, item_disc_amt numeric, bill_wise_disc_amt numeric, vat_amt numeric, amount numeric, "isVoid" int);
CREATE TABLE IF NOT EXISTS dbo.trn_bill_tax (bill_hdr_key int, tax_amount numeric);
CREATE TABLE IF NOT EXISTS dbo.mst_product (prod_key int PRIMARY KEY, prod_default_desc text);
CREATE TABLE IF NOT EXISTS dbo.mst_product_uom (prod_uom_key int PRIMARY KEY, uom_key int);
CREATE TABLE IF NOT EXISTS dbo.mst_uom (uom_key int PRIMARY KEY, uom_desc text);
