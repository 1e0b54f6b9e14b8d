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

-- The places, the dictionaries with the connection types, and the starter.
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
    (12, 2, 8, 'ContractValuesNode', '');
SELECT setval('nodes_id_seq', 12);
INSERT INTO nodes (parent_id, position, type, name, properties)
    SELECT 3, t.position, 'ConnectType', t.name, '<props><p n="TypeConnect">' || t.name || '</p></props>'
    FROM (VALUES (0, 'GSM'), (1, 'HAND'), (2, 'LPT'), (3, 'Modbus'), (4, 'USPD'), (5, 'HandGSM'),
                 (6, 'IscraModem'), (7, 'OPTO'), (8, 'OWEN'), (9, 'AlfaOPTO')) AS t (position, name);
