/* Stand-in for user32.dll's SetFocus, which Mono does not have: it returns the window it is given. */
void *SetFocus(void *hwnd)
{
    return hwnd;
}
