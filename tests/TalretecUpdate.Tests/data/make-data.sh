#!/bin/sh
# Test data of the 005 update engine: make-data.sh <folder> <cdn port>
# Builds in <folder>:
#   cdn/           what the CDN (stubs/StaticHttpServer) serves: the main configuration, the package
#                  configuration, the product configurations and payloads (cabinets made with gcab,
#                  payloads signed with osslsigncode and a test certificate of the subject the engine expects)
#   catalog.txt    the update server's catalog offering delta 3 of package hoffice90;
#   catalog-latest.txt  the same listing the installed delta 2; catalog-self.txt also offers the updater
#   installed/     the installed package (delta 2)
#   registry/      HKLM for MONO_REGISTRY_PATH: the engine's settings (127.0.0.1) and the installed package
#   ca.pem         the test certificate (trusted through the registry value CAFile)
set -e
OUT=$(realpath -m "$1"); CDN=http://127.0.0.1:$2
rm -rf "$OUT"; mkdir -p "$OUT/src" "$OUT/cdn/main" "$OUT/installed/hoffice90"
cd "$OUT"
INST=$OUT/installed/hoffice90

cert() { openssl req -x509 -newkey rsa:2048 -nodes -keyout "$1.key" -out "$1.pem" -days 3650 -subj "$2" \
	-addext extendedKeyUsage=codeSigning 2>/dev/null; }
cert ca "/O=SAMPLESOFT. INC,/CN=SAMPLESOFT. INC,"
cert other "/O=Other Soft/CN=Other Soft"
sign() { osslsigncode sign -certs "$OUT/${3:-ca}.pem" -key "$OUT/${3:-ca}.key" -in "$1" -out "$2" >/dev/null; }

# program <exe> <file version> <Main body>
program() {
	printf '[assembly: System.Reflection.AssemblyFileVersion("%s")]\nclass P { static void Main(string[] args) { %s } }\n' "$2" "$3" > src/p.cs
	mcs -out:"$1" src/p.cs >/dev/null
}
# xmlcab <cab> <xml file name> <xml>: a configuration cabinet holding one XML file
xmlcab() { mkdir -p src/x; printf '%s\n' "$3" > "src/x/$2"; (cd src/x && gcab -c "$1" "$2"); rm -r src/x; }

# the installed package: Writer 1.0.0.2, its data, a file the update deletes
program "$INST/Writer.exe" 1.0.0.2 'System.Console.WriteLine("Writer 2");'
printf 'data of delta 2\n' > "$INST/data.txt"
printf 'old\n' > "$INST/old.txt"

# main configuration
xmlcab "$OUT/cdn/main/hupdate.cab" hupdate.xml "<Main><Precedence Name=\"hoffice90\"/><UpdateInfoPath hoffice90=\"$CDN/info/hoffice90.html\"/></Main>"

# package configuration: delta 3 of project 9.0.1.100, product Writer (and the updater, for catalog-self)
P=$OUT/cdn/hoffice90; mkdir -p "$P/Delta3/Writer" "$P/Delta3/TalretecUpdate"
xmlcab "$P/hoffice90.cab" hoffice90.xml "<Main><VersionInfo Version=\"96\" Package=\"hoffice90\" Project=\"9.0.1.100\" Delta=\"3\"/><Product>\
<Writer Project=\"9.0.1.100\" Begin=\"9.0.1.100\" End=\"Delta3\" NewVersion=\"1.0.0.3\" Show=\"True\"/></Product></Main>"

# Delta3 of Writer: a copy (with its verify list), a cabinet, a delta, registry values, an execute step, a delete
D=$P/Delta3/Writer
program src/Writer.exe 1.0.0.3 'System.Console.WriteLine("Writer 3");'
sign src/Writer.exe "$D/Writer.exe"
sign src/Writer.exe "$OUT/BadWriter.exe" other
printf 'Writer.exe::%s::%s\n' "$(stat -c %s "$D/Writer.exe")" "$(md5sum "$D/Writer.exe" | cut -d' ' -f1)" > "$D/Writer.ver"
mkdir -p src/res/res
program src/res/PostInstall.exe 1.0.0.3 'System.IO.File.WriteAllText(System.AppDomain.CurrentDomain.BaseDirectory + "postinstall.txt", string.Join(" ", args));'
printf 'strings of delta 3\n' > src/res/res/strings.txt
(cd src/res && gcab -c ../Res.cab PostInstall.exe res/strings.txt)
sign src/Res.cab "$D/Res.cab"
mkdir -p src/delta/Delta
printf 'data of delta 3\n' > src/new.txt
xdelta3 -e -f -s "$INST/data.txt" src/new.txt src/delta/Delta/data.txt
printf '\\data.txt\n' > src/delta/Delta.lst
(cd src/delta && gcab -c ../Data.cab Delta.lst Delta/data.txt)
sign src/Data.cab "$D/Data.cab"
xmlcab "$P/Delta3/Writer.cab" Writer.xml "<Main>\
<DownLoad Name=\"Writer.exe\" Mode=\"Copy\" Verify=\"Writer.ver\"/>\
<DownLoad Name=\"Res.cab\" Mode=\"Cabinet\" Extract=\"True\"/>\
<DownLoad Name=\"Data.cab\" Mode=\"Delta\" Extract=\"True\"/>\
<Registry Root=\"2\" SetKey=\"hoffice90\\Writer\"><Value Name=\"Version\" Kind=\"String\" Value=\"1.0.0.3\"/><Value Name=\"Build\" Kind=\"DWord\" Value=\"3\"/></Registry>\
<Execute Path=\"PostInstall.exe\" Para=\"updated to delta 3\"/>\
<Delete Path=\"old.txt\"/></Main>"

# the self-update: a package configuration that also offers the updater (product TalretecUpdate), whose
# cabinet holds the new updater under TalretecUpdate\
S=$OUT/cdn/hoffice90-self; mkdir -p "$S/Main/TalretecUpdate" src/self/TalretecUpdate
xmlcab "$S/hoffice90.cab" hoffice90.xml "<Main><VersionInfo Version=\"96\" Package=\"hoffice90\" Project=\"9.0.1.100\" Delta=\"3\"/><Product>\
<TalretecUpdate Project=\"9.0.1.101\" Begin=\"9.0.1.101\" End=\"Delta0\" NewVersion=\"9.6.0.1\" SelfUpdate=\"True\" Update=\"Always\"/></Product></Main>"
xmlcab "$S/Main/TalretecUpdate.cab" TalretecUpdate.xml "<Main><DownLoad Name=\"TalretecUpdate.cab\" Mode=\"Special_SelfUpdate\"/>\
<Execute Path=\"TalretecUpdateUpdater.exe\" SelfUpdate=\"True\"/></Main>"
program src/self/TalretecUpdate/TalretecUpdateUpdater.exe 9.6.0.1 \
	'System.IO.File.WriteAllText(System.AppDomain.CurrentDomain.BaseDirectory + "selfupdate.txt", string.Join("|", args));'
(cd src/self && gcab -c ../Self.cab TalretecUpdate/TalretecUpdateUpdater.exe)
sign src/Self.cab "$S/Main/TalretecUpdate/TalretecUpdate.cab"
sign src/Self.cab "$OUT/BadSelf.cab" other

# the catalogs of the update server: product url key project delta
{
	echo "Torrolix $CDN/main - - -"
	for n in FrontNotice SelectNotice EndNotice; do echo "$n $CDN/notice/$n.html - - -"; done
} > catalog-base.txt
{ cat catalog-base.txt; echo "hoffice90 $CDN/hoffice90 - 9.0.1.100 3"; } > catalog.txt
{ cat catalog-base.txt; echo "hoffice90 $CDN/hoffice90 - 9.0.1.100 2"; } > catalog-latest.txt
{ cat catalog-base.txt; echo "hoffice90 $CDN/hoffice90-self - 9.0.1.100 3"; } > catalog-self.txt

# the registry (Mono's file registry, key names in lower case)
value() { printf '<value name="%s"\ntype="%s">%s</value>\n' "$1" "$2" "$3"; }
key() { d="$OUT/registry/LocalMachine/software/talretec/shared/talretecupdate/$1"; mkdir -p "$d"; shift
	{ echo "<values>"; while [ $# -gt 0 ]; do value "$1" "$2" "$3"; shift 3; done; echo "</values>"; } > "$d/values.xml"; }
key "" Protocol string tcp CAFile string "$OUT/ca.pem"
key _protocol/tcp Path string 127.0.0.1
key hoffice90 ProductName string "Office 9" Version string 9.6 Path string "$INST/" Project string 9.0.1.100 Delta int 2
key hoffice90/writer Name string Writer FilePath string "$INST/Writer.exe" Path string "$INST/" \
	Project string 9.0.1.100 Delta int 2 Visible string True
rm -rf src
