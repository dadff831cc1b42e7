/* Stand-in for user32's keyboard call on Windows: no key is held. Built into libuser32.so,
   which Mono loads for the plug-in's DllImport("user32.dll"). */
short GetKeyState(int nVirtKey)
{
    (void)nVirtKey;
    return 0;
}
