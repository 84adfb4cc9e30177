using System;
using System.Windows.Forms;
using ZallaNia.Services;
using ZallaNia.UI;

namespace ZallaNia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Visual styles and text rendering must be set before any form is created, or these
            // calls have no effect.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The context is built before the main form, because the form receives it through its
            // constructor.
            var context = new ApplicationBootstrapper().Build();

            Application.Run(new MainPosForm(context));
        }
    }
}
