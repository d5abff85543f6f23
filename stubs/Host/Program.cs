// STAND-IN for Excel itself: the program that loads the add-in (its assembly named on the command
// line), starts it, opens the workbook files named after it and shows the Excel window.
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ExcelHost.exe <add-in assembly> [workbook files...]");
                return 2;
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            Excel.Application application = new Excel.Application();
            HostForm form = new HostForm(application);
            AddInBase addIn = LoadAddIn(args[0], application);
            form.ShowAddIn(addIn);
            foreach (string file in args.Skip(1))
                application.Workbooks.Open(file);
            System.Windows.Forms.Application.Run(form);
            return 0;
        }

        /// <summary>Loads the add-in assembly, makes its add-in class and starts it, as the VSTO runtime does.</summary>
        public static AddInBase LoadAddIn(string assemblyPath, Excel.Application application)
        {
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            Type type = assembly.GetTypes().First(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
            AddInBase addIn = (AddInBase)Activator.CreateInstance(type);
            addIn.StartAddIn(application);
            return addIn;
        }
    }
}
