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

INSERT INTO btn_board (btnBoardNbr, microId, btnDoorNbr, btnBoardLocDescrip, btnBoardType, btnBarMap) VALUES
    (1, 11, 1, 'Front Door', 0, 3),        -- low-speed regular door with flexbars 1 and 2
    (2, 12, 2, 'Supply Drawer', 1, 1),     -- low-speed drawer with flexbar 1
    (3, 13, 3, 'Flex-track', 2, 15),       -- low-speed flex-track with four flexbars
    (4, 14, 4, 'Back Door', 3, 7),         -- low-speed no-latch door with three flexbars
    (5, 15, 0, 'Battery', 6, 0),           -- battery monitor
    (6, 21, 0, 'JIT Bin 1', 26, 0),        -- JITrBUD transmitters, on one base unit
    (7, 22, 0, 'JIT Bin 2', 26, 0),
    (8, 31, 5, 'RFID Cabinet', 33, 0),     -- RFID cabinet (type 0x21)
    (9, 41, 0, 'Remote Manager', 15, 0);   -- remote manager

INSERT INTO items VALUES (1, 'Gauze 4x4'), (2, 'Syringe 10 ml'), (3, 'IV Start Kit'), (4, 'Catheter 16 Fr');
INSERT INTO pocket (pktIid, btnBoardNbr, btnPocketNbr, pktState, pktCurQty, pktDescriptor, itemIid) VALUES
    (1, 1, 1, 0, 20, 'A1', 1),
    (2, 1, 2, 0, 15, 'A2', 2),
    (3, 6, 1, 0, 5, 'J1', 3),
    (4, 8, 1, 0, 2, 'R1', 4);
INSERT INTO lot_serial (pktIid, itemIid, tagId) VALUES (4, 4, 1048577), (4, 4, 1048578);
