/*
 * Serves as the entry point for the Excel plugin process. When given an argument, it opens the
 * Excel form with the Excel communication controller. For Excel 14 or later it also creates a
 * named system mutex that the form uses to open one document at a time across processes.
 */
namespace ExcelPlugin
{
    using global::ExcelPlugin.SourceCreation;
    using Plugins.ProcessCommunication;
    using System.Windows.Forms;
    using global::ExcelPlugin.UI;
    using Persistence.XSD;
    using System;
    using System.Threading;    

	public class ExcelProgram : Program
	{
        private static Mutex _excelMutex = null;

		[STAThread]
		public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                try
                {
                    var ver = Common.Common.GetExcelVersion();
                    if (ver >= 14)
                    {
                        _excelMutex = new Mutex(false, "VIDDSYNC.ExcelMutex");                                               
                    }

                    FormInitAndShow(new ExcelForm(_excelMutex), args[0],
                        new ProcessCommunication.ExcelProcessCommunicationController());
                }
                finally
                {
                    try
                    {
                        // Release throws when this thread does not hold the mutex, for example
                        // after the form has already released it; the empty catch absorbs that.
                        if (_excelMutex != null)
                        {
                            _excelMutex.ReleaseMutex();                            
                        }
                    }
                    catch
                    { }                
                }
            }
        }
	}
}
