using System.Reflection;
using System.Runtime.CompilerServices;

// Windows Forms under Mono keeps one X connection: test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests begin behind the licence check: this puts, before the first workbook set, the state that a
/// passing check leaves (WorkbookContext's shared default calculation settings). Nothing else sets it.
/// </summary>
internal static class LicensedState
{
    private static readonly object Gate = new object();
    private static bool done;

    internal static void Ensure()
    {
        lock (Gate)
        {
            if (done)
                return;
            var context = typeof(NormalMath).Assembly.GetType("WorkbookContext", true);
            RuntimeHelpers.RunClassConstructor(context.TypeHandle);
            var settings = context.GetNestedType("LoadSettings2", BindingFlags.NonPublic);
            var field = context.GetField("DefaultCalcSettings", BindingFlags.NonPublic | BindingFlags.Static);
            if (field.GetValue(null) == null)
                field.SetValue(null, System.Activator.CreateInstance(settings, true));
            done = true;
        }
    }
}
