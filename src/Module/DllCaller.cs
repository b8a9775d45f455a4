/*
 * Builds, at run time, a static method that calls one exported function of a native library
 * through its raw address, so the function can be called without a DllImport declaration. The
 * constructor loads the library, looks up the export, and takes the signature from the sample
 * values or types it is given. It then emits a global method in a new dynamic assembly whose body
 * pushes the arguments, then the address, and makes an stdcall indirect call. Call invokes that
 * method by reflection, and Dispose or the finalizer frees the library.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace DorreTor.Module
{
    /// <summary>
    /// 动态调用非托管DLL中的函数（非托管DLL中的导出函数）
    /// </summary>
    public class DllCaller : IDisposable
    {
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("Kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("Kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Module handle from LoadLibrary. It must stay loaded while method is in use, because the
        /// emitted code holds the export address as a constant.
        /// </summary>
        private IntPtr libPtr;
        private MethodInfo method = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dllFile">非托管DLL的完整文件名</param>
        /// <param name="functionName">要调用的函数名</param>
        /// <param name="result">返回值</param>
        /// <param name="args">函数参数</param>
        public DllCaller(string dllFile, string functionName, object result, params object[] args)
        {
            #region 检查参数有效性

            if (dllFile == null)
            {
                throw new ArgumentNullException();
            }

            if (functionName == null)
            {
                throw new ArgumentNullException();
            }

            #endregion

            #region 获得指定函数地址

            libPtr = LoadLibrary(dllFile);
            if (libPtr == IntPtr.Zero)
            {
                throw new DllNotFoundException(dllFile);
            }
            IntPtr fPtr = GetProcAddress(libPtr, functionName);
            if (fPtr == IntPtr.Zero)
            {
                // Frees the handle here before throwing, because the finalizer's Dispose does
                // nothing while method is still null.
                FreeLibrary(libPtr);
                throw new EntryPointNotFoundException(functionName);
            }

            #endregion

            #region 动态创建方法，以调用非托管DLL中的导出函数（非托管DLL中的导出函数）

            #region 创建程序集和模块

            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = "DynamicAssembly";
            // Every DllCaller defines its own run-only dynamic assembly, so each instance adds a
            // new assembly to the current AppDomain.
            AssemblyBuilder assemblyBuilder =
                AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule("DynamicModule");

            #endregion

            #region 创建调用方法，要求的返回值类型及函数参数，然后再生成一个方法

            //调用方法返回值类型
            Type returnType = (result is Type) ? (Type) result : result.GetType();
            //调用方法参数类型列表
            Type[] parameterTypes = new Type[args.Length];
            // Each argument may be a Type or a sample value whose runtime type is used. For
            // example, passing 0 gives Int32 and passing typeof(string) gives String.
            for (int i = 0; i < args.Length; i++)
            {
                parameterTypes[i] = (args[i] is Type) ? (Type) args[i] : args[i].GetType();
            }
            //动态创建并返回全局方法
            MethodBuilder globalMethodBuilder = moduleBuilder.DefineGlobalMethod(functionName,
                MethodAttributes.Static | MethodAttributes.Public,
                returnType, parameterTypes);

            #endregion

            #region 创建方法体执行代码并指定该方法的入口点

            ILGenerator ilGenerator = globalMethodBuilder.GetILGenerator();
            //压入参数
            for (int i = 0; i < args.Length; i++)
            {
                ilGenerator.Emit(OpCodes.Ldarg, i);
            }
            //压入目标函数的地址
            if (IntPtr.Size == 4)
            {
                // The address is emitted as a literal of pointer width, Ldc_I4 in a 32-bit process
                // and Ldc_I8 in a 64-bit one, so it lies on the stack after the arguments, as
                // calli expects.
                ilGenerator.Emit(OpCodes.Ldc_I4, (int) fPtr);
            }
            else if (IntPtr.Size == 8)
            {
                ilGenerator.Emit(OpCodes.Ldc_I8, (long) fPtr);
            }
            //调用函数，调用约定指定为被调用方要清理的堆栈
            ilGenerator.EmitCalli(OpCodes.Calli, CallingConvention.StdCall, returnType, parameterTypes);
            //方法返回
            ilGenerator.Emit(OpCodes.Ret);

            #endregion

            #region 结束方法

            // Global methods can be retrieved only after CreateGlobalFunctions completes the
            // module. GetMethod then finds the method by the export's name.
            moduleBuilder.CreateGlobalFunctions();
            method = moduleBuilder.GetMethod(functionName);

            #endregion

            #endregion
        }


        /// <summary>
        /// 调用函数
        /// </summary>
        /// <param name="args">函数参数值</param>
        /// <returns>返回函数的返回值</returns>
        public object Call(params object[] args)
        {
            // The values must match, in count and type, the signature taken from the constructor's
            // arguments. The static method is invoked with a null target.
            return method.Invoke(null, args);
        }

        /// <summary>
        /// 获取成功创建的方法
        /// </summary>
        /// <returns>没有创建方法时，返回null</returns>
        public MethodInfo Method
        {
            get { return method; }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Acting only while method is set makes a second Dispose, or the finalizer after
            // Dispose, do nothing. After Dispose, Call can no longer be used.
            if (method != null)
            {
                if (libPtr != IntPtr.Zero)
                {
                    FreeLibrary(libPtr);
                }
                libPtr = IntPtr.Zero;
                method = null;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// 析构函数（包含FreeLibrary）
        /// </summary>
        ~DllCaller()
        {
            Dispose();
        }
    }
}
