-- Stand-in Supply database (the station's database cannot be had here): the tables and columns
-- SupplyDatabaseSync reads, and a small seed. btnBoardType: 0-3 low-speed doors and drawers
-- (devices 128-131), 6 battery monitor (134), 26 JITrBUD transmitter, others the device type code.
CREATE TABLE btn_board (
    btnBoardNbr INTEGER PRIMARY KEY,
    microId INTEGER NOT NULL,
    btnDoorNbr INTEGER NOT NULL DEFAULT 0,
    btnBoardLocDescrip VARCHAR(40) NOT NULL,
    btnBoardType SMALLINT NOT NULL,
    btnBarMap SMALLINT NOT NULL DEFAULT 0
);
CREATE TABLE devices (deviceName VARCHAR(64) NOT NULL, deviceType INTEGER NOT NULL);
CREATE TABLE pocket (
    pktIid INTEGER PRIMARY KEY,
    btnBoardNbr INTEGER NOT NULL,
    btnPocketNbr INTEGER NOT NULL,
    pktState INTEGER NOT NULL DEFAULT 0,
    pktCurQty NUMERIC NOT NULL DEFAULT 0,
    pktDescriptor VARCHAR(20) NOT NULL,
    itemIid INTEGER NOT NULL
);
CREATE TABLE items (itemIid INTEGER PRIMARY KEY, itemName VARCHAR(80) NOT NULL);
CREATE TABLE lot_serial (pktIid INTEGER NOT NULL, itemIid INTEGER NOT NULL, tagId BIGINT NOT NULL);
