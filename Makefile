# Builds the program, the stand-in libraries (stubs/) and the tests into bin/.
ITEMS = ADMINISTRATORS=ADMINISTRATOR ADMINISTRATORS=ALICE USERS=ALICE USERS=BOB=REMOVE 'USERS=CORP\DAN' \
	'PC1:PASSWORD|alice|NewPass1' 'PC2:UNLOCK|alice|'

build:
	$(MAKE) -C stubs OUT=../bin
	xbuild /nologo /verbosity:quiet src/Domain_Watcher.csproj

test: build
	xbuild /nologo /verbosity:quiet tests/Tests.csproj
	cd bin && xvfb-run -a nunit-console -nologo -noshadow Tests.dll

# Opens the window on fresh copies of the example store and computers.
run: build
	rm -rf bin/run && mkdir bin/run && cp src/Store.xml stubs/computers/PC1 stubs/computers/PC2 bin/run/
	cd bin/run && DOMAIN_WATCHER_COMPUTERS=. mono ../Domain_Watcher.exe Store.xml OFFICE $(ITEMS)

.PHONY: build test run
