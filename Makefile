# Builds the library ZallaDor.eSojka.Common for .NET Framework 4.8 with Mono's compiler, the
# stand-ins of stubs/, the test assembly and the example, and runs the tests with NUnit 2.6.
MCS = mcs -sdk:4.8-api -nologo -codepage:utf8 -warn:0
NUNIT = /usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll
OUT = build/bin/net48
LIB = $(OUT)/ZallaDor.eSojka.Common.dll
TESTLIB = $(OUT)/ZallaDor.eSojka.Common.Test.dll
# TestDatabase reads ..\..\src\db_structure.sql from the tests' folder, as from src/solution/test/Common
SCHEMA = build/src/db_structure.sql

TEST_SRC = $(shell find src/solution/test -name '*.cs') stubs/nunit/Assertion.cs
EXAMPLE_SRC = $(wildcard src/solution/example/*.cs)
LIB_SRC = $(shell find src/solution/src -name '*.cs')

all: $(LIB) $(LIB).config $(OUT)/libkernel32.so $(TESTLIB) $(SCHEMA) $(OUT)/SqlServerStandIn.exe $(OUT)/Priklad.exe

$(LIB): $(LIB_SRC)
	@mkdir -p $(OUT)
	$(MCS) -target:library -out:$@ -r:System.Data -r:$(NUNIT) $(LIB_SRC)

$(LIB).config: src/ZallaDor.eSojka.Common.dll.config
	@mkdir -p $(OUT)
	cp $< $@

$(OUT)/libkernel32.so: stubs/kernel32/kernel32.c
	@mkdir -p $(OUT)
	gcc -shared -fPIC -O2 -o $@ $<

$(TESTLIB): $(TEST_SRC) $(LIB)
	$(MCS) -target:library -out:$@ -r:System.Data -r:$(NUNIT) -r:$(LIB) $(TEST_SRC)

$(SCHEMA): src/solution/src/db_structure.sql
	@mkdir -p $(@D)
	cp $< $@

$(OUT)/SqlServerStandIn.exe: $(wildcard stubs/sqlserver/*.cs)
	@mkdir -p $(OUT)
	$(MCS) -out:$@ $^

$(OUT)/Priklad.exe: $(EXAMPLE_SRC) $(LIB)
	$(MCS) -out:$@ -r:System.Data -r:$(LIB) $(EXAMPLE_SRC)

test: all
	stubs/run-with-standins.sh nunit-console -nologo -noresult $(LIB) $(TESTLIB)

example: all
	stubs/run-with-standins.sh mono $(OUT)/Priklad.exe

clean:
	rm -rf build

.PHONY: all test example clean
