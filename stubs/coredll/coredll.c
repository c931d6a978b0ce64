/* Stand-in for coredll.dll, the Windows CE system library, for its one P/Invoke here: LoadCursor.
 * The system cursors are numbered; the handle is the cursor's id itself, so each id has its own handle. */
#include <stdint.h>

void *LoadCursor(void *instance, int cursor_id)
{
    (void)instance;
    return (void *)(intptr_t)cursor_id;
}
