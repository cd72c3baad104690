/* Test library for NativeLibraryLoaderTests: two plain exports and one with the Ansi "A" suffix. */
int HelpersTestAdd(int a, int b) { return a + b; }
int HelpersTestMultiply(int a, int b) { return a * b; }
int HelpersTestNegateA(int a) { return -a; }
