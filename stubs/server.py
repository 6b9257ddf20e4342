#!/usr/bin/env python3
"""Stand-in server for the version servers and the launcher's website, on 127.0.0.1 only.

Serves the version manifest (format v2) and a version JSON for each version, whose client download is
the stand-in game jar with its real SHA-1 and size; the launcher document with news, managed servers
and an update block naming 0.3.0, whose download is the stand-in installer with its real size and
SHA-256; a blank hero image; and it prints one line for each diagnostics event posted to it.
Usage: server.py PORT OUT_DIR (OUT_DIR holds client.jar and setup.exe, as stubs/start builds them).
"""
import hashlib, http.server, json, struct, sys, zlib

port, out = int(sys.argv[1]), sys.argv[2]
base = f"http://127.0.0.1:{port}"
files = {"/mc/client.jar": open(f"{out}/client.jar", "rb").read(),
         "/api/MinecraftFreeLauncher-Setup-0.3.0.exe": open(f"{out}/setup.exe", "rb").read()}


def png(width, height, rgb):
    """A blank image of one colour."""
    chunk = lambda kind, data: struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\0" + bytes(rgb) * width for _ in range(height))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


files["/api/hero.png"] = png(192, 61, (46, 74, 58))
client = files["/mc/client.jar"]
game_args = ["--username", "${auth_player_name}", "--version", "${version_name}", "--gameDir", "${game_directory}",
             "--uuid", "${auth_uuid}", "--accessToken", "${auth_access_token}",
             {"rules": [{"action": "allow", "features": {"is_demo_user": True}}], "value": "--demo"},
             {"rules": [{"action": "allow", "features": {"has_custom_resolution": True}}],
              "value": ["--width", "${resolution_width}", "--height", "${resolution_height}"]}]
manifest = []
for id, kind, released in [("1.21.4", "release", "2024-12-03T10:12:57+00:00"), ("1.20.6", "release", "2024-04-29T12:46:09+00:00"),
                           ("24w14a", "snapshot", "2024-04-03T12:45:45+00:00"), ("b1.7.3", "old_beta", "2011-07-07T22:00:00+00:00"),
                           ("a1.2.6", "old_alpha", "2010-12-02T22:00:00+00:00")]:
    version = {"id": id, "type": kind, "releaseTime": released, "time": released, "mainClass": "StandInGame", "assets": id,
               "downloads": {"client": {"url": base + "/mc/client.jar", "sha1": hashlib.sha1(client).hexdigest(), "size": len(client)}},
               "libraries": []}
    if kind.startswith("old"):  # versions before 1.13 give their arguments as one string
        version["minecraftArguments"] = "--username ${auth_player_name} --version ${version_name} --gameDir ${game_directory}"
    else:
        version["arguments"] = {"game": game_args, "jvm": []}
    files[f"/mc/v1/{id}.json"] = json.dumps(version).encode()
    manifest.append({"id": id, "type": kind, "url": f"{base}/mc/v1/{id}.json", "time": released, "releaseTime": released,
                     "sha1": hashlib.sha1(files[f"/mc/v1/{id}.json"]).hexdigest(), "complianceLevel": 1})
files["/mc/version_manifest_v2.json"] = json.dumps({"latest": {"release": "1.21.4", "snapshot": "24w14a"}, "versions": manifest}).encode()
setup = files["/api/MinecraftFreeLauncher-Setup-0.3.0.exe"]
files["/api/launcher.json"] = json.dumps({
    "revision": 7,
    "content": {
        "eyebrow": "STAND-IN WEBSITE", "headline": "Build in the demo world", "summary": "Served by the stand-in server on this machine.",
        "primaryActionLabel": "Open the website", "primaryActionUrl": base + "/",
        "secondaryActionLabel": "All versions", "secondaryActionUrl": base + "/versions",
        "heroImageUrl": base + "/api/hero.png",
        "news": [{"tag": "UPDATE", "publishedAt": "2026-12-01", "title": "Launcher 0.3.0 is out", "summary": "Verified downloads and faster installs.", "url": base + "/news/launcher-0-3-0"},
                 {"tag": "SERVERS", "publishedAt": "2026-11-20", "title": "Two community servers", "summary": "Creative and survival, managed for you.", "url": base + "/news/servers"}]},
    "update": {"latestVersion": "0.3.0", "title": "Blockhub.example Launcher 0.3.0", "notes": "Faster installs and verified downloads.",
               "required": False, "downloadUrl": base + "/api/MinecraftFreeLauncher-Setup-0.3.0.exe",
               "sha256": hashlib.sha256(setup).hexdigest(), "sizeBytes": len(setup)},
    "multiplayer": {"enabled": True, "notice": "These servers are added to the game's Multiplayer list when you play.",
                    "servers": [{"name": "Blockhub Creative", "address": "creative.blockhub.example"},
                                {"name": "Blockhub Survival", "address": "survival.blockhub.example:25566"}]},
}).encode()


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        body = files.get(self.path)
        self.send_response(200 if body is not None else 404)
        self.send_header("Content-Length", str(len(body or b"")))
        self.end_headers()
        self.wfile.write(body or b"")

    def do_POST(self):
        event = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        print("diagnostics:", json.dumps(event), flush=True)
        self.send_response(204 if self.path == "/api/diagnostics" else 404)
        self.end_headers()

    def log_message(self, format, *args):
        pass


http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
