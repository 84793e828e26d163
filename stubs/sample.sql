-- Sample rows for a run against the stand-in's stubs/sample.json; carol is unknown to it.
INSERT INTO users (user_domain_id, user_name) VALUES (1, 'alice'), (2, 'bob'), (3, 'carol');
INSERT INTO machine_agents (id, user_domain_id, cloud_account_id, container_name, deleted) VALUES
    (11, 1, 1001, 'agent_11', 0),
    (12, 1, 1001, 'agent_12', 0),
    (13, 1, 1001, 'agent_13', 1),
    (21, 2, 1002, 'agent_21', 0),
    (31, 3, 1003, 'agent_31', 0),
    (32, 3, 1003, 'agent_32', 0);
