# Builds the stand-ins, the library, its tests and the example, and runs the tests under Mono.
XUNIT_CONSOLE = $(shell dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
TEST_DLL = tests/MiraTia.Tests/bin/Debug/net48/MiraTia.Tests.dll

all: build

stubs:
	$(MAKE) -C stubs

build: stubs
	dotnet build tests/MiraTia.Tests/MiraTia.Tests.csproj
	dotnet build example/MiraTia.Example.csproj

# HOME and MONO_REGISTRY_PATH point at a fresh folder, so no test touches the user's registry.
test: build
	tmp=$$(mktemp -d) && \
	HOME=$$tmp MONO_REGISTRY_PATH=$$tmp xvfb-run -a mono $(XUNIT_CONSOLE) $(TEST_DLL) -noshadow; \
	rc=$$?; rm -rf $$tmp; exit $$rc

clean:
	$(MAKE) -C stubs clean
	rm -rf src/bin src/obj tests/MiraTia.Tests/bin tests/MiraTia.Tests/obj example/bin example/obj

.PHONY: all stubs build test clean
