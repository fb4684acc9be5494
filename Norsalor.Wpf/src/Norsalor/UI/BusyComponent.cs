/*
 * Declares two icon-kind enums: window-control glyphs, which the update window's maximize button
 * switches between, and four spinner variants.
 */
using System.Windows.Threading;
using System.Windows;
using System.Security.RightsManagement;

namespace Norsalor.UI
{
    public enum VectorIconKind
    {
        WindowClose,
        WindowMaximize,
        WindowMinimize,
        WindowRestore
    }

    public enum RotateVectorIconKind
    {
        Spinner1,
        Spinner2,
        Spinner3,
        Spinner4
    }
}
