#!/usr/bin/env python3
"""替身：代替 Windows 的 netsh advfirewall firewall show|add|delete rule。
规则保存在 $IXLATO_STATE/firewall.json，输出格式与英文版 Windows 相同。"""
import json, os, sys

PATH = os.path.join(os.environ.get("IXLATO_STATE", "/tmp"), "firewall.json")
DEFAULT = [
    {"name": "远程桌面 - 用户模式(TCP-In)", "dir": "In", "protocol": "TCP", "localport": "3389", "action": "Allow"},
    {"name": "核心网络 - DNS (UDP-Out)", "dir": "Out", "protocol": "UDP", "localport": "Any", "action": "Allow"},
]


def fail(message):
    print(message)
    sys.exit(1)


args = sys.argv[1:]
if args[:2] != ["advfirewall", "firewall"] or len(args) < 4 or args[3] != "rule":
    fail("The following command was not found: " + " ".join(args))
rules = json.load(open(PATH, encoding="utf-8")) if os.path.exists(PATH) else DEFAULT
params = {a.split("=", 1)[0].lower(): a.split("=", 1)[1] for a in args[4:] if "=" in a}
direction = params.get("dir", "").capitalize()


def matches(rule):
    return ((params.get("name", "all").lower() == "all" or rule["name"] == params["name"])
            and (not direction or rule["dir"] == direction)
            and rule["protocol"].lower() == params.get("protocol", rule["protocol"]).lower()
            and rule["localport"] == params.get("localport", rule["localport"]))


op = args[2]
if op == "show":
    shown = [r for r in rules if matches(r)]
    if not shown:
        fail("No rules match the specified criteria.")
    for r in shown:
        print()
        for key, value in [("Rule Name", r["name"]), ("-" * 70, None), ("Enabled", "Yes"), ("Direction", r["dir"]),
                           ("Profiles", "Domain,Private,Public"), ("LocalIP", "Any"), ("RemoteIP", "Any"),
                           ("Protocol", r["protocol"]), ("LocalPort", r["localport"]), ("RemotePort", "Any"),
                           ("Action", r["action"])]:
            print(key if value is None else (key + ":").ljust(38) + value)
    print("\nOk.")
elif op == "add":
    if not params.get("name") or direction not in ("In", "Out") or params.get("action", "").lower() not in ("allow", "block"):
        fail("A specified value is not valid.")
    rules.append({"name": params["name"], "dir": direction, "protocol": params.get("protocol", "Any").upper(),
                  "localport": params.get("localport", "Any"), "action": params["action"].capitalize()})
    print("Ok.")
elif op == "delete":
    kept = [r for r in rules if not matches(r)]
    if len(kept) == len(rules):
        fail("No rules match the specified criteria.")
    print(f"\nDeleted {len(rules) - len(kept)} rule(s).\nOk.")
    rules = kept
else:
    fail("The following command was not found: " + " ".join(args))
json.dump(rules, open(PATH, "w", encoding="utf-8"), ensure_ascii=False)
