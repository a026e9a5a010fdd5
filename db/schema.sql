-- 主資料庫（start.sh 與測試載入）
CREATE DATABASE IF NOT EXISTS ExchInput CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS exch@localhost IDENTIFIED BY 'exch';
GRANT ALL ON ExchInput.* TO exch@localhost;
USE ExchInput;

CREATE TABLE IF NOT EXISTS user_power (
    UserSysNo SMALLINT, MenuID VARCHAR(20), Power VARCHAR(10), PRIMARY KEY (UserSysNo, MenuID));

CREATE TABLE IF NOT EXISTS tsbApply (
    tsbYear SMALLINT, tsbApplyNO INT, tsbApplyWordNum VARCHAR(30), tsbPayeeName VARCHAR(50),
    PRIMARY KEY (tsbYear, tsbApplyNO));

CREATE TABLE IF NOT EXISTS tsbPrePayDtl (
    tsbYear SMALLINT, tsbApplyNO INT, tsbApplySeq INT, tsbDecideNo INT, tsbDecideSeq INT, ViewYear SMALLINT, ViewNo INT,
    tsbMoney DECIMAL(14), tsbExchNo VARCHAR(20), tsbExchMakeDate DATE, tsbExchPassDate DATE,
    PRIMARY KEY (tsbYear, tsbApplyNO, tsbApplySeq, tsbDecideNo, tsbDecideSeq, ViewYear, ViewNo));

CREATE TABLE IF NOT EXISTS tsbPayDtl (
    tsbYear SMALLINT, tsbApplyNO INT, tsbApplySeq INT, tsbDecideNo INT, tsbDecideSeq INT, ViewYear SMALLINT, ViewNo INT,
    tsbMoney DECIMAL(14), tsbExchNo VARCHAR(20), tsbExchMakeDate DATE, tsbExchPassDate DATE,
    tsbMoney1 DECIMAL(14), tsbExchNo1 VARCHAR(20), tsbExchMakeDate1 DATE, tsbExchPassDate1 DATE,
    PRIMARY KEY (tsbYear, tsbApplyNO, tsbApplySeq, tsbDecideNo, tsbDecideSeq, ViewYear, ViewNo));

CREATE TABLE IF NOT EXISTS tsbEstimate (
    tsbYear SMALLINT, tsbApplyNO INT, tsbApplySeq INT, tsbDecideNo INT, tsbDecideSeq INT, ViewNo INT,
    tsbEstiTranBatchNo VARCHAR(20), tsbMoney DECIMAL(14), tsbExchNo VARCHAR(20), tsbExchMakeDate DATE, tsbExchPassDate DATE,
    PRIMARY KEY (tsbYear, tsbApplyNO, tsbApplySeq, tsbDecideNo, tsbDecideSeq, ViewNo));

CREATE TABLE IF NOT EXISTS tsbEstimateOverAgainst (
    tsbYear SMALLINT, tsbApplyNO INT, tsbApplySeq INT, tsbDecideNo INT, tsbDecideSeq INT, ViewNo INT,
    tsbEstiTranBatchNo VARCHAR(20), tsbMoney DECIMAL(14),
    tran_F_MarkCode VARCHAR(20), tran_F_PassCode VARCHAR(20), tran_F_MarkDate DATE, tran_F_PassDate DATE,
    PRIMARY KEY (tsbYear, tsbApplyNO, tsbApplySeq, tsbDecideNo, tsbDecideSeq, ViewNo));

CREATE TABLE IF NOT EXISTS tsbReceipt (
    tsbYear SMALLINT, tsbApplyNO INT, tsbApplySeq INT, tsbDecideNo INT, tsbDecideSeq INT,
    PreViewYear SMALLINT, PreViewNo INT, PayViewYear SMALLINT, PayViewNo INT, tsbReceiveSeq INT,
    tsbMoney DECIMAL(14), tsbExchNo VARCHAR(20), tsbExchMakeDate DATE, tsbExchPassDate DATE,
    PRIMARY KEY (tsbYear, tsbApplyNO, tsbApplySeq, tsbDecideNo, tsbDecideSeq, PreViewYear, PreViewNo, PayViewYear, PayViewNo, tsbReceiveSeq));
