# Builds the library ZallaDor.eSojka.Common for .NET Framework 4.8 with Mono's compiler,
# the kernel32 stand-in and the test assembly, and runs the tests with NUnit 2.6.
MCS = mcs -sdk:4.8-api -nologo -codepage:utf8 -warn:0
NUNIT = /usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll
OUT = build
LIB = $(OUT)/ZallaDor.eSojka.Common.dll
TESTLIB = $(OUT)/ZallaDor.eSojka.Common.Test.dll

TEST_FILES = $(shell find src -name '*Test*.cs') $(wildcard src/solution/test/*/*.cs)
TEST_SRC = $(filter-out %/Test.cs %/TestDatabase.cs,$(TEST_FILES)) stubs/nunit/Assertion.cs
LIB_SRC = $(filter-out $(TEST_FILES),$(shell find src -name '*.cs'))

all: $(LIB) $(LIB).config $(OUT)/libkernel32.so $(TESTLIB)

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

test: all
	cd $(OUT) && nunit-console -nologo -noresult ZallaDor.eSojka.Common.dll ZallaDor.eSojka.Common.Test.dll

clean:
	rm -rf $(OUT)

.PHONY: all test clean
