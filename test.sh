#!/usr/bin/env bash
# Builds the program, signs a throwaway document with openssl and checks the exit codes.
set -u
dotnet build -nologo -v q src/TalviTec.SymeDor.SignatureCertification || exit 1
exe=$PWD/src/TalviTec.SymeDor.SignatureCertification/bin/Debug/net48/SignatureCertification.exe
cd "$(mktemp -d)"
openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=test -days 1 2>/dev/null || exit 1
body='<doc><a>1</a></doc>'
sig=$(printf %s "$body" | openssl dgst -sha1 -sign key.pem | base64 -w0)
printf %s "<doc><a>1</a><signature><value>$sig</value></signature></doc>" > signed.xml
sed 's/<a>1/<a>2/' signed.xml > changed.xml
printf %s "$body" > nosig.xml
printf %s '<doc><a>1</a><signature><x /></signature></doc>' > novalue.xml
passed=0 failed=0
check() # expected exit code (-1 reads 255), text the output must hold, arguments
{
	out=$(mono "$exe" "${@:3}" 2>&1); code=$?
	if [ "$code" = "$1" ] && [[ $out == *"$2"* ]]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: ${*:3} gave $code: $out"; fi
}
check 1 "" cert.pem signed.xml
check 0 "" cert.pem changed.xml
check 255 "No signature was found" cert.pem nosig.xml
check 255 "No value was found" cert.pem novalue.xml
check 255 ""
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
