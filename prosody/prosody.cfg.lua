-- The project's chat server config (Debian's prosody 0.12, with prosody-modules for mod_broadcast).
-- Loopback only, c2s on port 15222, no s2s and no http; data under $PROSODY_DATA (start.sh sets it).
local data = ENV_PROSODY_DATA or "/tmp/carc-prosody-15222"

run_as_root = true
daemonize = false
pidfile = data .. "/prosody.pid"
data_path = data
log = { info = data .. "/prosody.log" }
certificates = "/etc/prosody/certs"

interfaces = { "127.0.0.1" }
c2s_ports = { 15222 }
modules_enabled = { "roster", "saslauth", "disco", "register" }
modules_disabled = { "s2s", "s2s_auth_certs" }

-- In-band registration and plain auth without TLS: loopback only.
allow_registration = true
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"

VirtualHost "localhost"

-- Game rooms: usable as soon as the first member joins.
Component "conference.localhost" "muc"
    muc_room_locking = false
    -- The game server answers recovery requests; a rejoin replays no old moves.
    muc_room_default_history_length = 0

-- all@broadcast.localhost reaches every online user (XMPPClient.sendBroadcastMessage).
Component "broadcast.localhost" "broadcast"
    broadcast_senders = { "admin@localhost" }
