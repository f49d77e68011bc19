/*
 * Runs the hidden scan form's message loop. Any exception escaping it is shown and also written as
 * a final OnPostAllTransfer line for the reader of standard output.
 */
using System;
using TwainDotNet;
using System.Windows.Forms;

namespace TwainWrapper
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Application.Run(new FormWrapper(args));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Console.WriteLine("OnPostAllTransfer;" + ex.ToString());
            }
        }
    }
}
