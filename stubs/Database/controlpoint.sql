-- Stand-in Control Point database (the station's database cannot be had here): the tables and
-- columns CPDatabaseSync reads, and a small seed. DeviceType holds the legacy drawer type codes
-- (1 cubie drawer, 6 accessible matrix, 9 carousel, 10 mini drawer, 12 remote manager,
-- 13 low-speed door, 16 low-speed no-latch door, 24 SMART remote manager, 27 JITrBUD).
CREATE TABLE PhysicalContainers (
    ContainerID INTEGER PRIMARY KEY,
    DeviceAddress INTEGER NOT NULL,
    DeviceSubaddress INTEGER NOT NULL DEFAULT 0,
    DeviceType SMALLINT NOT NULL,
    NumPockets INTEGER NOT NULL DEFAULT 0,
    Drawer INTEGER NOT NULL DEFAULT 0,
    Subdrawer INTEGER NOT NULL DEFAULT 0,
    LatchPosition INTEGER NOT NULL DEFAULT 0,
    DeviceSize INTEGER NOT NULL DEFAULT 1
);
CREATE TABLE LocationMaster (LocationID INTEGER PRIMARY KEY, ContainerID INTEGER NOT NULL, Pocket VARCHAR(8) NOT NULL);
CREATE TABLE ItemBalance (LocationID INTEGER NOT NULL, ItemID INTEGER NOT NULL, BalanceOnHand NUMERIC NOT NULL);
CREATE TABLE ItemMaster (ItemID INTEGER PRIMARY KEY, ItemNumber VARCHAR(20) NOT NULL, Description VARCHAR(80) NOT NULL);

INSERT INTO PhysicalContainers (ContainerID, DeviceAddress, DeviceSubaddress, DeviceType, NumPockets, Drawer, Subdrawer, LatchPosition, DeviceSize) VALUES
    -- cubie drawer 101 with a 1-wide cubie at latch 1 and a 2-wide cubie at latch 5
    (1, 101, 0, 1, 1, 1, 1, 1, 1),
    (2, 101, 0, 1, 1, 1, 2, 5, 2),
    -- mini drawer 102: six trays of 12, 6, 4, 3, 2 and 1 pockets
    (3, 102, 0, 10, 12, 2, 1, 0, 1),
    (4, 102, 0, 10, 6, 2, 2, 0, 1),
    (5, 102, 0, 10, 4, 2, 3, 0, 1),
    (6, 102, 0, 10, 3, 2, 4, 0, 1),
    (7, 102, 0, 10, 2, 2, 5, 0, 1),
    (8, 102, 0, 10, 1, 2, 6, 0, 1),
    -- carousel 103 with 8 pockets
    (9, 103, 0, 9, 8, 3, 0, 0, 1),
    -- low-speed doors: 104 with two flexbars (16 pockets), 105 with three (24 pockets)
    (10, 104, 0, 13, 16, 4, 0, 0, 1),
    (11, 105, 0, 16, 24, 5, 0, 0, 1),
    -- JITrBUD base unit 106 with transmitters 2001 and 2002
    (12, 106, 2001, 27, 1, 6, 1, 0, 1),
    (13, 106, 2002, 27, 1, 6, 2, 0, 1),
    -- remote manager 107, SMART remote manager 108, half height accessible matrix 109
    (14, 107, 0, 12, 0, 7, 0, 0, 1),
    (15, 108, 0, 24, 0, 8, 0, 0, 1),
    (16, 109, 0, 6, 0, 9, 2, 0, 1);

INSERT INTO ItemMaster VALUES (1, 'IBU-200', 'Ibuprofen 200 mg'), (2, 'APAP-500', 'Acetaminophen 500 mg');
INSERT INTO LocationMaster VALUES (1, 12, 'A1'), (2, 13, 'A1');
INSERT INTO ItemBalance VALUES (1, 1, 24), (2, 2, 10);
