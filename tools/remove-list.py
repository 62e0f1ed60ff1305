#!/usr/bin/env python3
"""Rewrites the <Compile Remove> list of src/Game.csproj: builds with the list off, takes out every file
with an error, and repeats until what is left compiles. Each entry gets its file's first error as reason.
Usage: python3 tools/remove-list.py   (from the checkout; takes a lock, so runs queue)"""
import fcntl, os, re, subprocess, sys

root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
proj = os.path.join(root, "src", "Game.csproj")
lock = open("/tmp/remove-list.lock", "w")
fcntl.flock(lock, fcntl.LOCK_EX)
files = sorted(os.path.relpath(os.path.join(d, f), os.path.join(root, "src"))
               for d, _, fs in os.walk(os.path.join(root, "src")) for f in fs
               if f.endswith(".cs") and "/obj/" not in d + "/" and "/bin/" not in d + "/")
removed = {}
err = re.compile(r"^(?:.*/)?src/(\S+?\.cs)\(\d+,\d+\): error (\w+): (.*?) \[")
while True:
    rsp = "/tmp/remove-list.rsp.props"
    with open(rsp, "w") as f:
        f.write("<Project><ItemGroup>%s</ItemGroup></Project>" %
                "".join('<Compile Remove="%s" />' % r for r in removed))
    out = subprocess.run(["dotnet", "build", proj, "-p:IncludeAll=true", "-p:ExtraRemove=" + rsp,
                          "--artifacts-path", "/tmp/art-remove-list", "-clp:NoSummary"],
                         capture_output=True, text=True).stdout
    new = {}
    for line in out.splitlines():
        m = err.match(line.strip())
        if m and m.group(1) not in removed and m.group(1) not in new:
            msg = m.group(3)
            n = re.search(r"name '([^']+)' could not be found|'([^']+)' does not exist in the namespace", msg)
            new[m.group(1)] = ("needs " + (n.group(1) or n.group(2))) if n else m.group(2) + " " + msg[:90]
    if not new:
        if "error" in out and " 0 Error" not in out:
            sys.exit("build fails outside src/:\n" + "\n".join(l for l in out.splitlines() if "error" in l)[:3000])
        break
    removed.update(new)
    print("removed %d more (%d in all)" % (len(new), len(removed)), flush=True)
text = open(proj).read()
body = "".join('\n    <Compile Remove="%s" /> <!-- %s -->' % (f, removed[f].replace("--", "-"))
               for f in sorted(removed))
text = re.sub(r"(<!--REMOVE-->).*?(\n  </ItemGroup>)", lambda m: m.group(1) + body + m.group(2), text, flags=re.S)
open(proj, "w").write(text)
print("%d of %d files in the build" % (len(files) - len(removed), len(files)))
