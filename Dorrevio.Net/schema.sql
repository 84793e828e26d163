CREATE TABLE users (
    user_domain_id INTEGER PRIMARY KEY,
    user_name TEXT NOT NULL
);

CREATE TABLE machine_agents (
    id INTEGER PRIMARY KEY,
    user_domain_id INTEGER NOT NULL REFERENCES users (user_domain_id),
    cloud_account_id INTEGER NOT NULL,
    container_name TEXT NOT NULL,
    deleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE container_snapshots (
    id INTEGER PRIMARY KEY,
    machine_agent_id INTEGER NOT NULL REFERENCES machine_agents (id),
    total_objects INTEGER NOT NULL,
    total_bytes INTEGER NOT NULL,
    recorded_at TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP
);
