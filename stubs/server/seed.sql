-- Seed for the Pelviria server stand-in (stubs/server). Run once into a new, empty state file.
-- Dates are text: 'YYYY-MM-DD HH:MM:SS'; expiry dates 'YYYY-MM-DD', '' = none.
--
-- Company 12 "Pelviria Demo Co". Warehouses: 1 Main Warehouse, 2 North Warehouse.
--
-- Users (login / password, roles, current warehouse, securekey / mobiletoken):
--   1 admin      / admin123       all roles (Administrator, rolecode ADMIN)  wh 1  ADMIN-KEY-0001      / ADMIN-TOKEN-0001
--   2 receiver   / receiver123    Receiver                                   wh 1  RECEIVER-KEY-0002   / RECEIVER-TOKEN-0002
--   3 picker     / picker123      Picker                                     wh 1  PICKER-KEY-0003     / PICKER-TOKEN-0003
--   4 stocktaker / stocktaker123  Stock Taker, View Inventory                wh 1  STOCKTAKER-KEY-0004 / STOCKTAKER-TOKEN-0004
--   5 viewer     / viewer123      View Inventory                             wh 1  VIEWER-KEY-0005     / VIEWER-TOKEN-0005
--   6 transfer   / transfer123    Transfer (rolecode TRANSFER), Receiver,
--                                 Change Warehouse                           wh 2  TRANSFER-KEY-0006   / TRANSFER-TOKEN-0006
--   7 manager    / manager123     Warehouse Manager, Change Warehouse,
--                                 Authorizes Adjustments                     wh 1  MANAGER-KEY-0007    / MANAGER-TOKEN-0007
-- userpassword holds the lowercase hex SHA1 of the password.

create table company (companyid integer primary key, companyname text);
insert into company values (12, 'Pelviria Demo Co');

create table warehouse (whid integer primary key, whname text, whaddress1 text, whaddress2 text, whaddress3 text,
  whcity text, whstate text, whzip text, whtel text, whfax text, timezone text);
insert into warehouse values (1, 'Main Warehouse', '1 Dock Road', '', '', 'Springfield', 'IL', '62701', '555-0100', '555-0101', 'America/Chicago');
insert into warehouse values (2, 'North Warehouse', '88 Ridge Street', '', '', 'Madison', 'WI', '53703', '555-0200', '555-0201', 'America/Chicago');

-- Locations, nested per warehouse by lft/rgt; one ildefault = 1 per warehouse.
create table invlocations (ilid integer primary key, warehouseid integer, ilname text, ildescription text, ildefault integer,
  ilgoodsin integer, ilgoodsout integer, lft integer, rgt integer, importcode text);
insert into invlocations values (1, 1, 'Receiving', 'Main receiving dock', 1, 1, 0, 1, 2, 'M-REC');
insert into invlocations values (2, 1, 'Aisle A', 'Aisle A', 0, 0, 0, 3, 8, 'M-A');
insert into invlocations values (3, 1, 'A-01', 'Aisle A bin 01', 0, 0, 0, 4, 5, 'M-A01');
insert into invlocations values (4, 1, 'A-02', 'Aisle A bin 02', 0, 0, 0, 6, 7, 'M-A02');
insert into invlocations values (5, 1, 'Aisle B', 'Aisle B', 0, 0, 0, 9, 12, 'M-B');
insert into invlocations values (6, 1, 'B-01', 'Aisle B bin 01', 0, 0, 0, 10, 11, 'M-B01');
insert into invlocations values (7, 1, 'Shipping', 'Main shipping dock', 0, 0, 1, 13, 14, 'M-SHP');
insert into invlocations values (11, 2, 'N-Receiving', 'North receiving dock', 1, 1, 0, 1, 2, 'N-REC');
insert into invlocations values (12, 2, 'N-Aisle 1', 'North aisle 1', 0, 0, 0, 3, 6, 'N-1');
insert into invlocations values (13, 2, 'N-1-01', 'North aisle 1 bin 01', 0, 0, 0, 4, 5, 'N-101');
insert into invlocations values (14, 2, 'N-Shipping', 'North shipping dock', 0, 0, 1, 7, 8, 'N-SHP');

create table roles (roleid integer primary key, rolename text, rolecode text, lft integer, rgt integer);
insert into roles values (1, 'Administrator', 'ADMIN', 1, 2);
insert into roles values (2, 'Receiver', 'RECEIVER', 3, 4);
insert into roles values (3, 'Picker', 'PICKER', 5, 6);
insert into roles values (4, 'Stock Taker', 'STOCKTAKER', 7, 8);
insert into roles values (5, 'View Inventory', 'VIEWINV', 9, 10);
insert into roles values (6, 'Warehouse Manager', 'WHMANAGER', 11, 12);
insert into roles values (7, 'Change Warehouse', 'CHANGEWH', 13, 14);
insert into roles values (8, 'Authorizes Adjustments', 'AUTHADJ', 15, 16);
insert into roles values (9, 'Transfer', 'TRANSFER', 17, 18);

create table users (userid integer primary key, whid integer, userloginname text, username text, userpassword text,
  usertype text, securekey text, specifyputaway integer, mobiletoken text, email text);
insert into users values (1, 1, 'admin', 'Ada Admin', 'f865b53623b121fd34ee5426c792e5c33af8c227', 'Administrator', 'ADMIN-KEY-0001', 0, 'ADMIN-TOKEN-0001', 'admin@pelviria.example');
insert into users values (2, 1, 'receiver', 'Rita Receiver', '02a14b79032661c386b7f8478aa1e97396afc353', 'user', 'RECEIVER-KEY-0002', 0, 'RECEIVER-TOKEN-0002', 'receiver@pelviria.example');
insert into users values (3, 1, 'picker', 'Pete Picker', '856b1fa14dd68366ea94de416caf42ce21bb0701', 'user', 'PICKER-KEY-0003', 0, 'PICKER-TOKEN-0003', 'picker@pelviria.example');
insert into users values (4, 1, 'stocktaker', 'Stan Taker', '21e45744e6762e8e6d63da3c6683d4a1204a9053', 'user', 'STOCKTAKER-KEY-0004', 0, 'STOCKTAKER-TOKEN-0004', 'stocktaker@pelviria.example');
insert into users values (5, 1, 'viewer', 'Vera Viewer', 'e0e4155ad61ff0817284b318207da75b0846ad5b', 'user', 'VIEWER-KEY-0005', 0, 'VIEWER-TOKEN-0005', 'viewer@pelviria.example');
insert into users values (6, 2, 'transfer', 'Tom Transfer', 'f5d83990fc8575407789099a85542bf53c2b50ca', 'user', 'TRANSFER-KEY-0006', 0, 'TRANSFER-TOKEN-0006', 'transfer@pelviria.example');
insert into users values (7, 1, 'manager', 'Mia Manager', 'f35bc30c0ab883785eb8909fe8db729e6e591a9e', 'user', 'MANAGER-KEY-0007', 0, 'MANAGER-TOKEN-0007', 'manager@pelviria.example');

create table userrole (userroleid integer primary key, userid integer, roleid integer);
insert into userrole (userid, roleid) values (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (1, 6), (1, 7), (1, 8), (1, 9);
insert into userrole (userid, roleid) values (2, 2);
insert into userrole (userid, roleid) values (3, 3);
insert into userrole (userid, roleid) values (4, 4), (4, 5);
insert into userrole (userid, roleid) values (5, 5);
insert into userrole (userid, roleid) values (6, 9), (6, 2), (6, 7);
insert into userrole (userid, roleid) values (7, 6), (7, 7), (7, 8);

create table unitofmeasurement (uomid integer primary key, "default" integer, uomname text, defaultqty integer);
insert into unitofmeasurement values (1, 1, 'EA', 1);
insert into unitofmeasurement values (2, 0, 'BOX', 12);
insert into unitofmeasurement values (3, 0, 'L', 1);

create table category (id integer primary key, name text, description text, shortcode text, imageid integer, deleted integer, clientid integer);
insert into category values (1, 'Hardware', 'Hardware and parts', 'HW', 0, 0, 0);
insert into category values (2, 'Chemicals', 'Resins and glues', 'CH', 0, 0, 0);
insert into category values (3, 'Food', 'Perishable goods', 'FD', 0, 0, 0);
insert into category values (4, 'Electronics', 'Serialized devices', 'EL', 0, 0, 0);

create table suppliers (supplierid integer primary key, suppliername text, supplieraddress1 text, supplieraddress2 text,
  suppliercity text, supplierstate text, supplierzip text, suppliercontact1 text, supplierphone1 text, suppliercontact2 text,
  supplierphone2 text, supplierofcphone text, supplierfax text, supplieremail1 text, supplieremail2 text, supplierwebsite text,
  supplieraccountno text, supplieraccountterms text, clientid integer);
insert into suppliers values (1, 'Acme Supply', '10 Main St', '', 'Peoria', 'IL', '61602', 'Al Acme', '555-1000', '', '', '555-1001', '555-1002', 'sales@acme.example', '', 'acme.example', 'AC-100', 'NET30', 0);
insert into suppliers values (2, 'Northwind Parts', '5 Lake Ave', '', 'Duluth', 'MN', '55802', 'Nora North', '555-2000', '', '', '555-2001', '555-2002', 'orders@northwind.example', '', 'northwind.example', 'NW-200', 'NET15', 0);
insert into suppliers values (3, 'Fresh Farms', '77 Field Rd', '', 'Ames', 'IA', '50010', 'Fred Farmer', '555-3000', '', '', '555-3001', '555-3002', 'hello@freshfarms.example', '', 'freshfarms.example', 'FF-300', 'COD', 0);

-- Lexicon: every concept and field code the app asks for.
create table cfconcept (cfconceptid integer primary key, conceptcode text, conceptname text, conceptnameplural text,
  conceptnameabbv text, conceptnameabbvplural text, use integer, role text);
insert into cfconcept values (1, 'PURCHASING', 'Purchasing', 'Purchasing', 'Purch', 'Purch', 1, '');
insert into cfconcept values (2, 'RECEIVING', 'Receiving', 'Receiving', 'Recv', 'Recv', 1, '');
insert into cfconcept values (3, 'INVENTORY', 'Inventory', 'Inventory', 'Inv', 'Inv', 1, '');
insert into cfconcept values (4, 'DELIVERY', 'Delivery', 'Deliveries', 'Dlv', 'Dlvs', 1, '');
insert into cfconcept values (5, 'RECEIPTS', 'Receipt', 'Receipts', 'Rcpt', 'Rcpts', 1, '');
insert into cfconcept values (6, 'ORDERS', 'Order', 'Orders', 'Ord', 'Ords', 1, '');
insert into cfconcept values (7, 'ADDRESS', 'Address', 'Addresses', 'Addr', 'Addrs', 1, '');
insert into cfconcept values (8, 'WORKORDERS', 'Work Order', 'Work Orders', 'WO', 'WOs', 1, '');
insert into cfconcept values (9, 'CUSTOMERS', 'Customer', 'Customers', 'Cust', 'Custs', 1, '');
insert into cfconcept values (10, 'PURCHASEORDER', 'Purchase Order', 'Purchase Orders', 'PO', 'POs', 1, '');
insert into cfconcept values (11, 'CUSTOMERORDER', 'Customer Order', 'Customer Orders', 'CO', 'COs', 1, '');
insert into cfconcept values (12, 'TRANSFERORDER', 'Transfer Order', 'Transfer Orders', 'TO', 'TOs', 1, '');
insert into cfconcept values (13, 'CLIENT', 'Client', 'Clients', 'Cli', 'Clis', 1, '');
insert into cfconcept values (14, 'CYCLECOUNT', 'Cycle Count', 'Cycle Counts', 'CC', 'CCs', 1, '');
insert into cfconcept values (15, 'ITEMMASTER', 'Item', 'Items', 'Item', 'Items', 1, '');
insert into cfconcept values (16, 'SUPPLIER', 'Supplier', 'Suppliers', 'Supp', 'Supps', 1, '');
insert into cfconcept values (17, 'WAREHOUSE', 'Warehouse', 'Warehouses', 'WH', 'WHs', 1, '');
insert into cfconcept values (18, 'WAREHOUSETRANSFER', 'Warehouse Transfer', 'Warehouse Transfers', 'WT', 'WTs', 1, '');
insert into cfconcept values (19, 'LOCATION', 'Location', 'Locations', 'Loc', 'Locs', 1, '');
insert into cfconcept values (20, 'SHIPMENT', 'Shipment', 'Shipments', 'Shp', 'Shps', 1, '');
insert into cfconcept values (21, 'REORDERITEMS', 'Reorder Item', 'Reorder Items', 'Reord', 'Reords', 1, '');

create table cfvalues (cfid integer primary key, conceptid integer, fieldcode text, fieldname text, fieldnameabbv text, use integer, mustuse integer);
insert into cfvalues (conceptid, fieldcode, fieldname, fieldnameabbv, use, mustuse) values
  (11, 'COFORDERNO', 'Order Number', 'Order #', 1, 1),
  (14, 'CCFDAMAGED', 'Damaged', 'Dmg', 1, 0),
  (14, 'CCFDATESTARTED', 'Date Started', 'Started', 1, 0),
  (14, 'CCFEXPECTED', 'Expected', 'Exp', 1, 0),
  (14, 'CCFFOUND', 'Found', 'Fnd', 1, 0),
  (14, 'CCFNUMBER', 'Count Number', 'Count #', 1, 0),
  (4, 'DFRECEIPTNO', 'Receipt Number', 'Receipt #', 1, 0),
  (15, 'IMFLOTNO', 'Lot Number', 'Lot #', 1, 0),
  (15, 'IMFPERISHDATE', 'Expiry Date', 'Exp', 1, 0),
  (15, 'IMFQTY', 'Quantity', 'Qty', 1, 0),
  (15, 'IMFSERIALNO', 'Serial Number', 'SN', 1, 0),
  (15, 'IMFSKU', 'SKU', 'SKU', 1, 1),
  (15, 'IMFUPCEAN', 'UPC/EAN', 'UPC', 1, 0),
  (10, 'POFPONUM', 'PO Number', 'PO #', 1, 1),
  (12, 'COFTRANSFERNO', 'Transfer Number', 'Transfer #', 1, 1);

create table cfsection (cfsectionid integer primary key, sectioncode text, sectionname text, use integer, role text);
insert into cfsection values (1, 'RECEIVING', 'Receiving', 1, '');
insert into cfsection values (2, 'PICKING', 'Picking', 1, '');
insert into cfsection values (3, 'INVENTORY', 'Inventory', 1, '');
insert into cfsection values (4, 'CYCLECOUNT', 'Cycle Counts', 1, '');

-- Items: 101 plain, 102 lot-tracked, 103 perishable, 104 serialized, 105 plain.
create table itemmaster (imasterid integer primary key, imastersku text not null, imasterupc text not null, imasterdesc text,
  imastercategory text, imasteruom text, imasterprice real, imasterweight real, imastereconorder real, imasterleadtime integer,
  imasterkit integer, imasterimage text, perishable integer, tracklot integer, active integer, leakageriskid integer,
  minccfrequencyid integer, clientid integer, serialized integer, userfield1 text, userfield2 text, userfield3 text,
  userfield4 text, userfield5 text);
insert into itemmaster values (101, 'WIDGET-001', '012345678905', 'Blue Widget', 'Hardware', 'EA', 4.50, 0.2, 10, 5, 0, 'widget.png', 0, 0, 1, 0, 0, 0, 0, '', '', '', '', '');
insert into itemmaster values (102, 'RESIN-002', '012345678912', 'Epoxy Resin Kit', 'Chemicals', 'EA', 19.99, 1.1, 5, 10, 0, 'resin.png', 0, 1, 1, 0, 0, 0, 0, '', '', '', '', '');
insert into itemmaster values (103, 'MILK-003', '012345678929', 'Fresh Milk 1L', 'Food', 'L', 1.25, 1.0, 24, 2, 0, 'milk.png', 1, 0, 1, 0, 0, 0, 0, '', '', '', '', '');
insert into itemmaster values (104, 'SCAN-004', '012345678936', 'Handheld Scanner', 'Electronics', 'EA', 249.00, 0.5, 1, 14, 0, 'scanner.png', 0, 0, 1, 0, 0, 0, 1, '', '', '', '', '');
insert into itemmaster values (105, 'CABLE-005', '012345678943', 'USB Cable 2m', 'Hardware', 'EA', 3.10, 0.1, 20, 5, 0, 'cable.png', 0, 0, 1, 0, 0, 0, 0, '', '', '', '', '');
-- Items 201-255: plain bulk items BULK-001..BULK-055, so the inventory list has more than one page of 50.
insert into itemmaster with recursive n(i) as (select 1 union all select i + 1 from n where i < 55)
  select 200 + i, printf('BULK-%03d', i), printf('0999%08d', i), printf('Bulk Part %d', i), 'Hardware', 'EA', 1.00, 0.1, 10, 5, 0, '', 0, 0, 1, 0, 0, 0, 0, '', '', '', '', '' from n;

create table itemmasteruom (imuomid integer primary key, imasterid integer, uomid integer, quantity integer, splituomid integer);
insert into itemmasteruom (imasterid, uomid, quantity, splituomid) values (101, 1, 1, 0), (101, 2, 12, 1), (102, 1, 1, 0), (103, 3, 1, 0), (104, 1, 1, 0), (105, 1, 1, 0), (105, 2, 12, 1);

-- Par levels per warehouse. In warehouse 2, items 101 (stock 5, par 30) and 105 (stock 0, par 20) are below par.
create table itemmasterwh (imasterwhid integer primary key, imasterid integer, warehouseid integer, reorderlvl real, parlevel real, defaultloc text, imasterwhilid integer);
insert into itemmasterwh (imasterid, warehouseid, reorderlvl, parlevel, defaultloc, imasterwhilid) values
  (101, 1, 10, 40, 'A-01', 3), (102, 1, 5, 20, 'A-01', 3), (103, 1, 5, 20, 'A-02', 4), (104, 1, 1, 5, 'B-01', 6), (105, 1, 5, 10, 'B-01', 6),
  (101, 2, 10, 30, 'N-1-01', 13), (102, 2, 5, 10, 'N-1-01', 13), (104, 2, 1, 2, 'N-1-01', 13), (105, 2, 5, 20, 'N-1-01', 13);

-- Stock on hand: one row per warehouse x location x item x lot x expiry.
create table stock (stockid integer primary key autoincrement, whid integer, invlocationid integer, imasterid integer, lotnumber text not null default '',
  expirydate text not null default '', quantity real not null default 0, uom text, datedelivered text, purchasedprice real, receiptid integer default 0);
insert into stock (stockid, whid, invlocationid, imasterid, lotnumber, expirydate, quantity, uom, datedelivered, purchasedprice) values
  (1, 1, 3, 101, '', '', 40, 'EA', '2024-01-10 09:00:00', 4.50),
  (2, 1, 4, 101, '', '', 10, 'EA', '2024-01-10 09:00:00', 4.50),
  (3, 1, 3, 102, 'LOT-A1', '', 25, 'EA', '2024-01-12 09:00:00', 19.99),
  (4, 1, 6, 102, 'LOT-B7', '', 15, 'EA', '2024-02-01 09:00:00', 19.99),
  (5, 1, 4, 103, '', '2030-06-30', 20, 'L', '2024-02-05 09:00:00', 1.25),
  (6, 1, 6, 104, '', '', 5, 'EA', '2024-02-10 09:00:00', 249.00),
  (7, 1, 6, 105, '', '', 3, 'EA', '2024-02-10 09:00:00', 3.10),
  (8, 2, 13, 101, '', '', 5, 'EA', '2024-01-20 09:00:00', 4.50),
  (9, 2, 13, 102, 'LOT-N1', '', 12, 'EA', '2024-01-20 09:00:00', 19.99),
  (10, 2, 13, 104, '', '', 2, 'EA', '2024-01-20 09:00:00', 249.00);
-- Bulk items 201-255: 10 each in Aisle A (location 2) of warehouse 1.
insert into stock (whid, invlocationid, imasterid, quantity, uom, datedelivered, purchasedprice)
  select 1, 2, imasterid, 10, 'EA', '2024-03-01 09:00:00', 1.00 from itemmaster where imasterid between 201 and 255;

-- Serial numbers. picked = 1: picked for an order and no longer in stock (in transit when reservefortransferid is set).
create table serials (serialid integer primary key, imasterid integer, whid integer, invlocationid integer, serialno text,
  clientid integer default 0, reservefororderid integer default 0, reservefortransferid integer default 0,
  putaway integer default 1, limbo integer default 0, damaged integer default 0, picked integer default 0);
insert into serials (serialid, imasterid, whid, invlocationid, serialno) values
  (1, 104, 1, 6, 'SN-1001'), (2, 104, 1, 6, 'SN-1002'), (3, 104, 1, 6, 'SN-1003'), (4, 104, 1, 6, 'SN-1004'), (5, 104, 1, 6, 'SN-1005'),
  (6, 104, 2, 13, 'SN-2001'), (7, 104, 2, 13, 'SN-2002');
-- SN-1006 was picked for transfer order 9002 and is in transit to warehouse 2.
insert into serials (serialid, imasterid, whid, invlocationid, serialno, reservefortransferid, picked) values (8, 104, 1, 7, 'SN-1006', 9002, 1);

-- Purchase orders with lines; a PO is open while any line has delivered < polqty.
create table poheader (pohid integer primary key, pohaltid text, whid integer, pohsupplierid integer, pohrequiredby text,
  pohprepareddate text, pohcreateddate text, pohpreparedby integer, pohshipmethod text, pohterms text, clientid integer default 0, notes text);
insert into poheader values (5001, 'PO-5001', 1, 1, '2024-07-01 00:00:00', '2024-06-01 10:00:00', '2024-06-01 10:00:00', 1, 'Ground', 'NET30', 0, 'Mixed PO: plain, lot, perishable, serialized');
insert into poheader values (5002, 'PO-5002', 1, 2, '2024-07-15 00:00:00', '2024-06-05 10:00:00', '2024-06-05 10:00:00', 1, 'Freight', 'NET15', 0, 'Cables and widgets');
insert into poheader values (5003, 'PO-5003', 1, 1, '2024-05-01 00:00:00', '2024-04-01 10:00:00', '2024-04-01 10:00:00', 1, 'Ground', 'NET30', 0, 'Fully received (closed)');
insert into poheader values (5004, 'PO-5004', 2, 2, '2024-07-20 00:00:00', '2024-06-10 10:00:00', '2024-06-10 10:00:00', 1, 'Ground', 'NET15', 0, 'North warehouse cables');

create table poline (polid integer primary key, pohid integer, polimasterid integer, polvitemno text, poldesc text, poluom text,
  polunitcost real, polqty real, delivered real default 0, locationid integer default 0);
insert into poline values (1, 5001, 101, 'AC-WID-1', 'Blue Widget', 'EA', 4.50, 20, 0, 3);
insert into poline values (2, 5001, 102, 'AC-RES-2', 'Epoxy Resin Kit', 'EA', 19.99, 10, 0, 3);
insert into poline values (3, 5001, 103, 'AC-MLK-3', 'Fresh Milk 1L', 'L', 1.25, 12, 0, 4);
insert into poline values (4, 5001, 104, 'AC-SCN-4', 'Handheld Scanner', 'EA', 249.00, 3, 0, 6);
insert into poline values (5, 5002, 105, 'NW-CBL-5', 'USB Cable 2m', 'EA', 3.10, 50, 0, 6);
insert into poline values (6, 5002, 101, 'NW-WID-1', 'Blue Widget', 'EA', 4.40, 8, 3, 3);
insert into poline values (7, 5003, 101, 'AC-WID-1', 'Blue Widget', 'EA', 4.50, 5, 5, 3);
insert into poline values (8, 5004, 105, 'NW-CBL-5', 'USB Cable 2m', 'EA', 3.10, 6, 0, 13);

-- Customer orders. status: open | picked | shipped. pickclaimerid 0 = unclaimed.
create table customer (customerid integer primary key, fullname text);
insert into customer values (1, 'Acme Stores'), (2, 'Beta Retail'), (3, 'Gamma Co'), (4, 'Delta Shop'), (5, 'Epsilon Ltd');

create table customerorder (customerorderid integer primary key, ordernumber text, customerid integer, whid integer, ordereddate text,
  status text default 'open', pickclaimerid integer default 0, completed integer default 0, cancelled integer default 0);
insert into customerorder (customerorderid, ordernumber, customerid, whid, ordereddate, pickclaimerid) values
  (7001, 'SO-7001', 1, 1, '2024-06-10 08:00:00', 0),
  (7002, 'SO-7002', 2, 1, '2024-06-11 08:00:00', 0),
  (7003, 'SO-7003', 3, 1, '2024-06-12 08:00:00', 7),
  (7004, 'SO-7004', 4, 2, '2024-06-12 09:00:00', 0),
  (7005, 'SO-7005', 5, 1, '2024-06-13 08:00:00', 0);

create table customerorderitems (customerorderitemid integer primary key, customerorderid integer, imasterid integer, quantity real,
  uom text, customerprice real, discountpercentage real default 0, partofkit integer default 0, pickedquantity real default 0,
  shippedquantity real default 0, dropshipquantity real default 0);
insert into customerorderitems (customerorderitemid, customerorderid, imasterid, quantity, uom, customerprice) values
  (1, 7001, 101, 4, 'EA', 9.00),
  (2, 7001, 102, 5, 'EA', 35.00),
  (3, 7002, 104, 2, 'EA', 399.00),
  (4, 7002, 103, 3, 'L', 2.50),
  (5, 7003, 101, 2, 'EA', 9.00),
  (6, 7004, 101, 1, 'EA', 9.00),
  (7, 7005, 105, 10, 'EA', 6.00);

-- Allocations: allocatedquantity = still to pick at that location/lot; pickedquantity = picked from it.
create table customerorderallocation (allocationid integer primary key, customerorderitemid integer, invlocationid integer,
  lotnumber text not null default '', expirydate text not null default '', allocatedquantity real, pickedquantity real default 0, shippedquantity real default 0);
insert into customerorderallocation (allocationid, customerorderitemid, invlocationid, lotnumber, expirydate, allocatedquantity) values
  (1, 1, 3, '', '', 4),
  (2, 2, 3, 'LOT-A1', '', 5),
  (3, 3, 6, '', '', 2),
  (4, 4, 4, '', '2030-06-30', 3),
  (5, 5, 4, '', '', 2),
  (6, 6, 13, '', '', 1),
  (7, 7, 6, '', '', 3);

-- Transfer orders: picked at the origin warehouse, received at the destination.
create table transferorder (transferorderid integer primary key, originwhid integer, destinationwhid integer, draft integer default 0,
  completed integer default 0, requiredby text, createddate text, preparedby integer, prepareddate text, shipvia text, deleted integer default 0,
  deletedby integer default 0, deleteddate text, cancelled integer default 0, cancelledby integer default 0, cancelleddate text,
  cancelledreason text, notes text, pickclaimerid integer default 0);
insert into transferorder (transferorderid, originwhid, destinationwhid, requiredby, createddate, preparedby, prepareddate, shipvia, notes) values
  (9001, 1, 2, '2024-07-05 00:00:00', '2024-06-15 09:00:00', 1, '2024-06-15 09:00:00', 'Van', 'Ready to pick at Main Warehouse'),
  (9002, 1, 2, '2024-06-30 00:00:00', '2024-06-01 09:00:00', 1, '2024-06-01 09:00:00', 'Van', 'Picked and shipped, ready to receive at North Warehouse');

create table transferorderitems (transferorderitemid integer primary key autoincrement, transferorderid integer, imasterid integer, quantity real,
  uom text, pickedquantity real default 0, deliveredquantity real default 0);
insert into transferorderitems values (1, 9001, 101, 6, 'EA', 0, 0);
insert into transferorderitems values (2, 9001, 104, 1, 'EA', 0, 0);
insert into transferorderitems values (3, 9002, 102, 4, 'EA', 4, 0);
insert into transferorderitems values (4, 9002, 105, 2, 'EA', 2, 0);
insert into transferorderitems values (5, 9002, 104, 1, 'EA', 1, 0);

create table transferorderallocation (allocationid integer primary key autoincrement, transferorderitemid integer, invlocationid integer,
  lotnumber text not null default '', expirydate text not null default '', allocatedquantity real, pickedquantity real default 0);
insert into transferorderallocation values (1, 1, 3, '', '', 6, 0);
insert into transferorderallocation values (2, 2, 6, '', '', 1, 0);
insert into transferorderallocation values (3, 3, 3, 'LOT-A1', '', 0, 4);
insert into transferorderallocation values (4, 4, 6, '', '', 0, 2);
insert into transferorderallocation values (5, 5, 6, '', '', 0, 1);

-- Cycle counts: one row per count, one per counted location, and the counted lines once a location is processed.
create table cyclecount (cyclecountid integer primary key, whid integer, createdby integer, claimerid integer default 0,
  datestarted text, inprogress integer default 0, completed integer default 0, completedby integer default 0, completeddate text,
  approved integer default 0, approvedby integer default 0, approveddate text, accuracy real default 0, notifyemail text default '');
insert into cyclecount (cyclecountid, whid, createdby, claimerid, datestarted) values (8001, 1, 1, 0, '2024-06-20 07:00:00');

create table cyclecountlocation (cyclecountlocationid integer primary key, cyclecountid integer, invlocationid integer,
  completed integer default 0, completedby integer default 0, completeddate text, removed integer default 0);
insert into cyclecountlocation (cyclecountlocationid, cyclecountid, invlocationid) values (1, 8001, 3), (2, 8001, 4), (3, 8001, 6);

create table cyclecountitem (cyclecountitemid integer primary key, cyclecountlocationid integer, imasterid integer, lotnumber text default '',
  expirydate text default '', serial text default '', expected real, found real, damaged real, unexpected integer default 0);

-- Stock adjustments received through the new API.
create table stockadjustment (adjustmentid integer primary key, userid integer, whid integer, imasterid integer, itemsku text,
  clientid integer, note text, createddate text);
create table stockadjustmentline (lineid integer primary key, adjustmentid integer, invlocationid integer, lotnumber text,
  expirydate text, serialno text, found real, damaged real, previousquantity real, newquantity real);

-- Receipts without a PO, as uploaded (clientreceiptid = the device's receiptid).
create table receipt (receiptid integer primary key, clientreceiptid integer, ponumber text, supplierid integer, whid integer,
  invlocationid integer, datedelivered text, userid integer);

-- Uploaded change rows already applied (one key per row), so repeated uploads apply once.
create table appliedupload (rowkey text primary key, tablename text, applieddate text);

-- Sessions handed out by SOAP GetSession and SSO sign-in.
create table sessions (sessionid text primary key, userid integer, kind text, createddate text);

-- Single sign-on per subdomain (the app uses the first label of its server host: "127" for http://127.0.0.1:PORT).
create table ssoconfig (subdomain text primary key, enabled integer, domain text, clientid text, organizationid text);
insert into ssoconfig values ('127', 0, 'signin-one.example', 'pelviria-mobile', 'org_pelviria_12');
