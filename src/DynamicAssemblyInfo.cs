using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using WELMERIA.Utilities;

namespace Mailservice
{
    public class DynamicAssemblyInfo
    {
        public DynamicAssemblyInfo()
        {
            PARAMETERS = new List<string>();
            LAST_EXECUTED_DATETIME = DateTime.MinValue;
        }
        public string DLL_NAME { get; set; }
        public string CLASS_NAME { get; set; }
        public string FUNCTION_NAME { get; set; }

        public int INTERVAL_MINTUES { get; set; }
        public DateTime START_TIME { get; set; }
        public DateTime LAST_EXECUTED_DATETIME { get; set; }

        public List<string> PARAMETERS { get; set; }
        public object InvokeFunction(object[] parameters)
        {
            return InvokeFunction(DLL_NAME, CLASS_NAME, FUNCTION_NAME, parameters);
        }

        public object InvokeFunction(string dllName,string className,string functionName, object [] parameters)
        {
            try
            {
                object instance;
                if (dllName.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1)
                {
                    string executablePath = System.Windows.Forms.Application.ExecutablePath;
                    dllName = executablePath.Substring(0, executablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1) + dllName;
                }

                Type dllType = System.Reflection.Assembly.LoadFile(dllName).GetType(className);
                instance = Activator.CreateInstance(dllType);
                return dllType.InvokeMember(functionName, System.Reflection.BindingFlags.InvokeMethod, null, instance, parameters);

            }
            catch (Exception e)
            {
                Logger.ErrorLog(e.Message + " Trace Exception : " + e.StackTrace, "InvokeFunction(DynamicAssemblyInfo.cs)");
                throw e;
            }
        }
    }
}
