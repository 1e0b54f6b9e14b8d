-- The configuration database of IASKUE_lite (PostgreSQL). Create a database from it with
--   createdb -U postgres iaskue && psql -U postgres -d iaskue -f schema.sql

-- The configuration tree: a row a node, its class in type, its settings in properties
-- (<props><p n="name">value</p>...</props>, other nodes referred to by id).
CREATE TABLE nodes (
    id serial PRIMARY KEY,
    parent_id integer REFERENCES nodes (id) ON DELETE CASCADE,
    position integer NOT NULL DEFAULT 0,
    type text NOT NULL,
    name text NOT NULL DEFAULT '',
    properties text NOT NULL DEFAULT ''
);

-- The values read for the resource parameters, with their quality (192: a good value).
CREATE TABLE parameter_values (
    parameter_id integer NOT NULL REFERENCES nodes (id) ON DELETE CASCADE,
    time timestamp NOT NULL,
    value double precision,
    quality integer NOT NULL DEFAULT 192,
    PRIMARY KEY (parameter_id, time)
);

-- The database's own properties, such as its structure version.
CREATE TABLE bd_properties (
    key text PRIMARY KEY,
    value text
);

-- The places with their connection group, the dictionaries with the connection types, and the
-- starter.
INSERT INTO nodes (id, parent_id, position, type, properties) VALUES
    (1, NULL, 0, 'Nodes', ''),
    (2, NULL, 1, 'DictionariesNode', ''),
    (3, 2, 0, 'TypesConnectNode', ''),
    (4, 2, 1, 'TypesPlaceNode', ''),
    (5, 2, 2, 'TypesResourceNode', ''),
    (6, 2, 3, 'TypesDeviceNode', ''),
    (7, 2, 4, 'AnalyticsParametersNode', ''),
    (8, NULL, 2, 'StarterNode', ''),
    (9, 2, 5, 'TypesSensor', ''),
    (10, 2, 6, 'MetrologicalValuesNode', ''),
    (11, 2, 7, 'UserValuesNode', ''),
    (12, 2, 8, 'ContractValuesNode', ''),
    (13, 1, 0, 'ConnectsNode', '');
SELECT setval('nodes_id_seq', 13);
INSERT INTO nodes (parent_id, position, type, name, properties)
    SELECT 3, t.position, 'ConnectType', t.name, '<props><p n="TypeConnect">' || t.name || '</p></props>'
    FROM (VALUES (0, 'GSM'), (1, 'HAND'), (2, 'LPT'), (3, 'Modbus'), (4, 'USPD'), (5, 'HandGSM'),
                 (6, 'IscraModem'), (7, 'OPTO'), (8, 'OWEN'), (9, 'AlfaOPTO')) AS t (position, name);

-- A place type whose additional properties give a point's coordinates on the map.
WITH place AS (INSERT INTO nodes (parent_id, position, type, name) VALUES (4, 0, 'TypePlaceNode', 'Место учета') RETURNING id),
    properties AS (INSERT INTO nodes (parent_id, position, type, name) SELECT id, 0, 'TypePlaceAdditionProperties', 'Дополнительные свойства' FROM place RETURNING id)
INSERT INTO nodes (parent_id, position, type, name)
    SELECT properties.id, t.position, 'PropertyTypePlace', t.name
    FROM properties, (VALUES (0, 'Широта'), (1, 'Долгота')) AS t (position, name);

-- The resource types, each with a group of the parameters its meters' channels give.
WITH resources AS (INSERT INTO nodes (parent_id, position, type, name)
        SELECT 5, t.position, 'TypeResource', t.name
        FROM (VALUES (0, 'Теплоэнергия'), (1, 'Электроэнергия'), (2, 'Водоснабжение')) AS t (position, name)
        RETURNING id, name),
    groups AS (INSERT INTO nodes (parent_id, position, type, name) SELECT id, 0, 'TypeResourceGroup', 'Текущие' FROM resources RETURNING id, parent_id)
INSERT INTO nodes (parent_id, position, type, name)
    SELECT groups.id, t.position, 'TypeResourceParameter', t.name
    FROM groups JOIN resources ON resources.id = groups.parent_id
    JOIN (VALUES ('Теплоэнергия', 0, 'Q'), ('Теплоэнергия', 1, 'V'), ('Электроэнергия', 0, 'A+'), ('Водоснабжение', 0, 'V'))
        AS t (resource, position, name) ON t.resource = resources.name;

-- The device types: each model number that DeviceInitializer (003) has a driver for, named by
-- its driver.
INSERT INTO nodes (parent_id, position, type, name, properties)
    SELECT 6, row_number() OVER (ORDER BY t.model) - 1, 'TypeDevice', t.name, '<props><p n="Model">' || t.model || '</p></props>'
    FROM (VALUES
    (-309, 'NarrowbandReceiver'), (1, 'Pulsar'), (2, 'Pulsar'), (3, 'Pulsar'), (4, 'Pulsar'),
    (5, 'Pulsar'), (9, 'Set561'), (12, 'PulsarM'), (14, 'PulsarM'), (17, 'SE3'), (35, 'Gamma'),
    (98, 'PulsarM'), (99, 'PulsarM'), (100, 'PulsarM'), (101, 'PulsarM'), (102, 'PulsarM'),
    (103, 'PulsarM'), (112, 'Pulsar256_M'), (114, 'PulsarM'), (120, 'PulsarM'), (121, 'VisT'),
    (131, 'Multical601'), (132, 'PulsarM'), (136, 'DeviceCPPExtract'), (145, 'PulsarM'),
    (148, 'PulsarM'), (150, 'Multical66'), (153, 'PulsarM'), (154, 'PulsarM'), (156, 'DemoDevice'),
    (163, 'DeviceCPPExtract'), (166, 'PulsarM'), (171, 'PulsarM'), (172, 'PulsarM'),
    (173, 'Gamma'), (179, 'PulsarM'), (180, 'PulsarM'), (184, 'DeviceCPPExtract'),
    (185, 'DeviceCPPExtract'), (187, 'Pulsar_2_8_NS'), (188, 'DeviceCPPExtract'),
    (189, 'DeviceCPPExtract'), (192, 'PulsarM'), (196, 'PulsarRadioUSB'), (197, 'PulsarM'),
    (198, 'PulsarM'), (205, 'PulsarM'), (226, 'PulsarM'), (227, 'PulsarM'), (228, 'ModemPulsar4K'),
    (230, 'DeviceCPPExtract'), (252, 'PulsarM'), (260, 'PulsarM'), (264, 'PulsarM'),
    (266, 'PulsarM'), (271, 'PulsarM'), (272, 'PulsarM'), (275, 'PulsarM'), (279, 'PulsarM'),
    (280, 'PulsarM'), (289, 'PulsarM'), (290, 'PulsarM'), (295, 'PulsarM'), (297, 'PulsarM'),
    (298, 'DeviceCPPExtract'), (299, 'PulsarM'), (300, 'DeviceCPPExtract'),
    (304, 'DeviceCPPExtract'), (305, 'DeviceCPPExtract'), (308, 'PulsarM'), (311, 'PulsarM'),
    (312, 'NarrowbandTransmitter'), (313, 'PulsarM'), (317, 'PulsarM'), (457, 'BacNetDevice')) AS t (model, name);
