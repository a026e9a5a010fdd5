-- Stand-in for the accounting system's database (Web.config AccDBName), which belongs to another system:
-- only the one table of vouchers that ExchInputDAO.UpdateExchNo reads. Load after db/schema.sql.
CREATE DATABASE IF NOT EXISTS AccDB CHARACTER SET utf8mb4;
GRANT ALL ON AccDB.* TO exch@localhost;
CREATE TABLE IF NOT EXISTS AccDB.vouchers (
    ExchType VARCHAR(20), ViewCode VARCHAR(30), ExchNo VARCHAR(20), MakeDate DATE, PassDate DATE,
    PRIMARY KEY (ExchType, ViewCode));
