using System;

namespace ZallaNia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Visual styles and text rendering must be set before any form is created, or these
            // calls have no effect.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // The container is built before the main form, because the form receives it through
            // its constructor.
            var builder = new ZallaNia.Services.ApplicationBootstrapper();
            var container = builder.Build();

            System.Windows.Forms.Application.Run(new ZallaNia.UI.MainPosForm(container));
        }
    }
}
