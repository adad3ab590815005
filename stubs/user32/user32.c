/* Stand-in for Windows' user32: the six functions src/Win32.cs imports.
   Menus, window styles and mouse capture are Windows' own; here they change nothing. */
void *GetMenu(void *hWnd) { (void)hWnd; return 0; }
int SetWindowLongA(void *hWnd, int nIndex, int dwNewLong) { (void)hWnd; (void)nIndex; (void)dwNewLong; return 0; }
int SetWindowPos(void *hWnd, void *after, int x, int y, int cx, int cy, unsigned int flags)
{ (void)hWnd; (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags; return 1; }
int SetMenu(void *hWnd, void *hMenu) { (void)hWnd; (void)hMenu; return 1; }
void *SetCapture(void *hWnd) { (void)hWnd; return 0; }
int ReleaseCapture(void) { return 1; }
