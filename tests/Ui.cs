using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

// The tests share one UI thread, what it has seen and the add-in's folders, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One shared WinForms UI thread for the tests; records every form shown and answers modal ones. Seen and Answers belong to that thread: use them inside Run or WaitFor.</summary>
public static class Ui
{
    private static readonly Lazy<Control> _invoker = new Lazy<Control>(Start);
    private static readonly HashSet<Form> _known = new HashSet<Form>();

    public static List<string> Seen { get; } = new List<string>();
    public static Queue<string> Answers { get; } = new Queue<string>();

    private static Control Start()
    {
        Control invoker = null;
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            invoker = new Control();
            invoker.CreateControl();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) => Watch();
            timer.Start();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.WaitOne();
        return invoker;
    }

    public static void Run(Action action)
    {
        Exception error = null;
        IAsyncResult done = _invoker.Value.BeginInvoke((Action)(() => { try { action(); } catch (Exception e) { error = e; } }));
        if (!done.AsyncWaitHandle.WaitOne(30000))
            throw new TimeoutException("The UI thread is blocked");
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }

    public static bool WaitFor(Func<bool> condition, int ms = 15000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        for (bool done = false; ; Thread.Sleep(50))
        {
            Run(() => done = condition());
            if (done || DateTime.Now > end)
                return done;
        }
    }

    // Runs on the UI thread by its timer, which also ticks inside modal loops (message boxes, dialogs).
    private static void Watch()
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
        {
            if (_known.Add(form))
            {
                // Mono's message box draws its text itself rather than in a label.
                string drawn = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;
                Seen.Add(form.Text + ": " + string.Join(" ", new[] { drawn }.Concat(All(form).OfType<Label>().Select(l => l.Text)).Where(t => !string.IsNullOrEmpty(t))));
            }
            if (!form.Modal)
                continue;
            List<Button> buttons = All(form).OfType<Button>().ToList();
            string answer = Answers.Count > 0 ? Answers.Dequeue() : null;
            Button press = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == answer);
            TextBox box = All(form).OfType<TextBox>().FirstOrDefault();
            if (press == null && answer != null && box != null)
                box.Text = answer;
            (press ?? form.AcceptButton as Button ?? buttons.FirstOrDefault(b => b.DialogResult != DialogResult.None) ?? buttons.FirstOrDefault())?.PerformClick();
        }
    }

    private static IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
