/*
 * Turns off the Windows CE soft input panel and disposes the InputPanel object even if disabling
 * it throws.
 */
using Microsoft.WindowsCE.Forms;

internal sealed class InputPanelHelper
{
    public static void DisableInputPanel()
    {
        InputPanel panel = new InputPanel();
        try
        {
            panel.Enabled = false;
        }
        finally
        {
            panel.Dispose();
        }
    }
}
