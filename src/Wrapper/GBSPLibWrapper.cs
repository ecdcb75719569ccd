/*
 * Drives a native BSP map compiler loaded from GBSPLib.dll. The constructor calls Initialize,
 * which hands GBSP_Init pointers to two managed callbacks and copies the function table it returns
 * into _functionHook. Each native command checks _isInitialized, turns one table entry into a
 * Cdecl delegate, invokes it and casts the int result. Native output and errors come back through
 * the callbacks, get their placeholders filled and are raised as OnMessageReceived. Compile runs
 * the stages in order: create, save (which also frees the in-memory BSP), then optional visibility
 * and lighting on the saved file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using taltaTro.Hurricane.InterOp.Marshalling;
using taltaTro.Hurricane.InterOp.Wrapper.Enums;
using taltaTro.Hurricane.InterOp.Wrapper.EventArgs;
using taltaTro.Hurricane.InterOp.Wrapper.Structs;

using taltaTro.Hurricane.Extensions;

namespace taltaTro.Hurricane.InterOp.Wrapper
{
    /// <summary>
    /// GBSP MapCompiler Wrapper class.
    /// </summary>
    public class GBSPLibWrapper : IDisposable
    {
        #region Members

        /// <summary>
        /// Kept as a const because the DllImport attribute at the end of the class needs a
        /// compile-time value; the same name appears in the missing-DLL error message.
        /// </summary>
        public const string CompilerLibrary = @"GBSPLib.dll";

        #region Delegates
        /// <summary>
        /// Receives a format string and seven pointer-sized argument slots from native code;
        /// ErrorCallback substitutes them into placeholders.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ERROR_CB(string message, IntPtr additionalInfo, IntPtr additionalInfo2, IntPtr additionalInfo3, IntPtr additionalInfo4, IntPtr additionalInfo5, IntPtr additionalInfo6, IntPtr additionalInfo7);

        /// <summary>
        /// Each of these delegate types matches one entry of the native function table and is only
        /// built from a pointer via GetDelegateForFunctionPointer, never handed to native code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int GBSP_CANCEL_COMPILE();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int GBSP_CREATE_BSP(string mapFileName, IntPtr bspParams);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int GBSP_FREE_BSP();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int GBSP_LightGBSPFile(string bspFileName, IntPtr lightParams);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int GBSP_SAVE_FILE(string bspFileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int GBSP_UpdateEntities(string mapFileName, string bspFileName);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate int GBSP_VisGBSPFile(string bspFileName, IntPtr visParams);

        /// <summary>
        /// Same shape as ERROR_CB; used for ordinary output routed to PrintCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PRINTF_CB(string message, IntPtr additionalInfo, IntPtr additionalInfo2, IntPtr additionalInfo3, IntPtr additionalInfo4, IntPtr additionalInfo5, IntPtr additionalInfo6, IntPtr additionalInfo7);
        #endregion

        #region Members
        /// <summary>
        /// These fields hold the callback delegates for as long as native code may call them, since
        /// a collected delegate leaves its function pointer invalid.
        /// </summary>
        private ERROR_CB _errorCb;
        private PRINTF_CB _printCb;
        /// <summary>
        /// Copy of the native function table read in Initialize; every command takes its entry
        /// point from here.
        /// </summary>
        private GBSP_FuncHook _functionHook;
        /// <summary>
        /// Set to true only after the table was read; every native command throws
        /// InvalidOperationException while it is false.
        /// </summary>
        private bool _isInitialized;
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the GBSPLibWrapper class.
        /// </summary>
        public GBSPLibWrapper()
        {
            // Construction therefore loads the native library and throws the wrapped exceptions
            // from Initialize if that fails.
            Initialize();
        }
        #endregion

        #region Events
        /// <summary>
        /// Triggers when a message is sent by the compiler.
        /// </summary>
        public event EventHandler<GbspLibMessageEventArgs> OnMessageReceived;
        #endregion

        #region Event Handling
        private void ErrorCallback(string message, IntPtr additionalInfo, IntPtr additionalInfo2, IntPtr additionalInfo3, IntPtr additionalInfo4, IntPtr additionalInfo5, IntPtr additionalInfo6, IntPtr additionalInfo7)
        {
            // Placeholders are plain text replacements, not printf formatting: for message "Face
            // %i of %3i" with slots 5 and 12 the result is "Face 5 of 12". Both %2i and %2.2f read
            // slot two as a float through GetFloat, while slot one is always inserted as an
            // integer.
            var result = message
                .Replace("%i", additionalInfo.ToString())
                .Replace("%2i", GetFloat(additionalInfo2).ToString())
                .Replace("%2.2f", GetFloat(additionalInfo2).ToString())
                .Replace("%3i", additionalInfo3.ToString())
                .Replace("%4i", additionalInfo4.ToString())
                .Replace("%5i", additionalInfo5.ToString())
                .Replace("%6i", additionalInfo6.ToString())
                .Replace("%7i", additionalInfo7.ToString());

            // Raised synchronously inside the native call, so the compiler waits until every
            // handler returns.
            if (this.OnMessageReceived != null)
                this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Error, Message = result });
        }

        private void PrintCallback(string message, IntPtr additionalInfo, IntPtr additionalInfo2, IntPtr additionalInfo3, IntPtr additionalInfo4, IntPtr additionalInfo5, IntPtr additionalInfo6, IntPtr additionalInfo7)
        {
            // Same substitution as ErrorCallback; only the reported MessageType differs.
            var result = message
                .Replace("%i", additionalInfo.ToString())
                .Replace("%2i", GetFloat(additionalInfo2).ToString())
                .Replace("%2.2f", GetFloat(additionalInfo2).ToString())
                .Replace("%3i", additionalInfo3.ToString())
                .Replace("%4i", additionalInfo4.ToString())
                .Replace("%5i", additionalInfo5.ToString())
                .Replace("%6i", additionalInfo6.ToString())
                .Replace("%7i", additionalInfo7.ToString());

            if (this.OnMessageReceived != null)
                this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Output, Message = result });
        }
        #endregion

        #region Functions
        /// <summary>
        /// Reads the first four bytes of the value's ToBytes result as a single-precision float
        /// with BitConverter; any exception, such as fewer than four bytes, yields 0.
        /// </summary>
        private static float GetFloat(IntPtr intPtr)
        {
            try
            {
                return BitConverter.ToSingle(intPtr.ToBytes(), 0);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Cancels the current compilation process.
        /// </summary>
        public void CancelCompile()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Not initialized!");
            }

            // The delegate is rebuilt from the table pointer on every call; each command below
            // follows the same pattern.
            GBSP_CANCEL_COMPILE gbspCancel = (GBSP_CANCEL_COMPILE)Marshal.GetDelegateForFunctionPointer(_functionHook.GBSP_Cancel, typeof(GBSP_CANCEL_COMPILE));

            gbspCancel.Invoke();
        }

        /// <summary>
        /// Initializes the GBSP MapCompiler.
        /// This is called when sending the first command to the GBSPLibWrapper.
        /// </summary>
        public GBSP_FuncHook Initialize()
        {
            try
            {
                // New delegates are stored in fields before their pointers are taken, so calling
                // Initialize again replaces the earlier callbacks and the table copy.
                _errorCb = new ERROR_CB(ErrorCallback);
                _printCb = new PRINTF_CB(PrintCallback);

                // GBSP_Init receives the hook struct as a pointer and returns a pointer to the
                // native function table.
                IntPtr result = GBSP_Init(new GBSP_Hook { Error = Marshal.GetFunctionPointerForDelegate(_errorCb), Printf = Marshal.GetFunctionPointerForDelegate(_printCb) }.GetPointer());

                _functionHook = result.ToStruct<GBSP_FuncHook>();
                _isInitialized = true;

                return _functionHook;
            }
            catch (DllNotFoundException dllNotFoundException)
            {
                // Only a missing DLL gets its own message; any other failure, for example loading
                // the library into a process of the wrong bitness, falls to the general catch
                // below.
                throw new Exception(string.Format("The '{0}' file was not found.", CompilerLibrary), dllNotFoundException);
            }
            catch (Exception ex)
            {
                throw new Exception("Unspecific error occured - are you sure you running a 32bit process? ", ex);
            }
        }

        /// <summary>
        /// Updates all entities.
        /// </summary>
        /// <param name="mapFileName">The input file name.</param>
        /// <param name="bspName">The output file name.</param>
        /// <returns><c>true</c> in case of success; otherwise, <c>false</c>.</returns>
        public bool UpdateEntities(string mapFileName, string bspName)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Not initialized!");
            }

            GBSP_UpdateEntities gbspUpdateEntities = (GBSP_UpdateEntities)Marshal.GetDelegateForFunctionPointer(_functionHook.GBSP_UpdateEntities, typeof(GBSP_UpdateEntities));

            // Unlike the other commands this returns a bool: true only when the native function
            // returns exactly 1.
            return gbspUpdateEntities.Invoke(mapFileName, bspName) == 1;
        }

        /// <summary>
        /// Creates a new BSP file by the specified parameters.
        /// </summary>
        /// <param name="mapFileName">The input file name.</param>
        /// <param name="parameters">The parameters.</param>
        public GBSP_RETVAL CreateBsp(string mapFileName, BspParms parameters)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Not initialized!");
            }

            GBSP_CREATE_BSP gbspCreateBsp = (GBSP_CREATE_BSP)Marshal.GetDelegateForFunctionPointer(_functionHook.GBSP_CreateBSP, typeof(GBSP_CREATE_BSP));

            // The parameters are passed as a pointer, and the native int passes through the cast
            // to GBSP_RETVAL unchanged.
            return (GBSP_RETVAL)gbspCreateBsp.Invoke(mapFileName, parameters.GetPointer());
        }

        /// <summary>
        /// Saves the current applied algorithm to the specified bsp result file.
        /// </summary>
        /// <param name="bspFileName">The output file name.</param>
        public GBSP_RETVAL SaveBsp(string bspFileName)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Not initialized!");
            }

            GBSP_SAVE_FILE gbspSaveFile = (GBSP_SAVE_FILE)Marshal.GetDelegateForFunctionPointer(_functionHook.GBSP_SaveGBSPFile, typeof(GBSP_SAVE_FILE));
            GBSP_FREE_BSP gbspFreeBsp = (GBSP_FREE_BSP)Marshal.GetDelegateForFunctionPointer(_functionHook.GBSP_FreeBSP, typeof(GBSP_FREE_BSP));

            // Free runs after the save whatever the save returned, and its own result is
            // discarded, so a new CreateBsp is needed before saving again.
            int result = gbspSaveFile.Invoke(bspFileName);

            gbspFreeBsp.Invoke(); //from now on the bsp gets freed! (delete pGBSPFile...)

            return (GBSP_RETVAL)result;
        }

        /// <summary>
        /// Calculates the visiblility of all elements and saves the result of the specified bsp file.
        /// </summary>
        /// <param name="bspFileName">The output file name.</param>
        /// <param name="parms">the <see cref="VisParms"/>.</param>
        public GBSP_RETVAL CalculateVisibiliy(string bspFileName, VisParms parms)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Not initialized!");
            }

            // Takes a file name rather than the in-memory BSP; Compile calls it only after SaveBsp
            // has written that file.
            GBSP_VisGBSPFile gbspVisGbspFile = (GBSP_VisGBSPFile)Marshal.GetDelegateForFunctionPointer(_functionHook.GBSP_VisGBSPFile, typeof(GBSP_VisGBSPFile));

            return (GBSP_RETVAL)gbspVisGbspFile.Invoke(bspFileName, parms.GetPointer());
        }

        /// <summary>
        /// Calculates the radiosity of all elements and saves the result of the specified bsp file.
        /// </summary>
        /// <param name="bspFileName">The output file name.</param>
        /// <param name="parms">the <see cref="LightParms"/>.</param>
        public GBSP_RETVAL CalculateRadiosity(string bspFileName, LightParms parms)
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Not initialized!");
            }

            GBSP_LightGBSPFile gbspLightGbspFile = (GBSP_LightGBSPFile)Marshal.GetDelegateForFunctionPointer(_functionHook.GBSP_LightGBSPFile, typeof(GBSP_LightGBSPFile));

            return (GBSP_RETVAL)gbspLightGbspFile.Invoke(bspFileName, parms.GetPointer());
        }

        /// <summary>
        /// Builds the <see cref="LightParms"/> class from the MinLight float arguments.
        /// </summary>
        /// <param name="lightParms"></param>
        /// <param name="r">The <see cref="geVec3d.X"/> value.</param>
        /// <param name="g">The <see cref="geVec3d.Y"/> value.</param>
        /// <param name="b">The <see cref="geVec3d.Z"/> value.</param>
        public LightParms BuildLightParams(LightParms lightParms, float r, float g, float b)
        {
            // Only MinLight is replaced, with r, g and b as X, Y and Z; callers should use the
            // returned value, which keeps every other setting from the argument.
            geVec3d minLight = new geVec3d { X = r, Y = g, Z = b };
            lightParms.MinLight = minLight;
            return lightParms;
        }

        /// <summary>
        /// Compiles a map file to it's bsp file version by the specified <see cref="BspParms"/> and calculates the visibility by the <see cref="VisParms"/> and perfoms lighting.
        /// </summary>
        /// <param name="mapFileName">The input file name</param>
        /// <param name="bspParms">The <see cref="BspParms"/>.</param>
        /// <param name="visParms">The <see cref="VisParms"/> .</param>
        /// <param name="lightParms">The radiosity creation params; can be null/</param>
        /// <param name="bspFileName">The output file name.</param>
        public string Compile(string mapFileName, BspParms bspParms, VisParms visParms = default(VisParms), LightParms lightParms = default(LightParms), string bspFileName = "")
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Not initialized!");
            }

            // Strips up to two extensions and appends .bsp in the map's folder:
            // C:\maps\level.old.map and C:\maps\level.map both give C:\maps\level.bsp.
            string resultFileName = Path.Combine(Path.GetDirectoryName(mapFileName), Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(mapFileName)) + ".bsp");

            // A non-blank bspFileName overrides the derived path for all later stages and for the
            // return value.
            if (!string.IsNullOrWhiteSpace(bspFileName))
            {
                resultFileName = bspFileName;
            }

            var stageResult = CreateBsp(mapFileName, bspParms);
            // Only GBSP_ERROR and GBSP_CANCEL stop the run, and any other result falls through to
            // the next stage. Each stop raises a message and returns an empty string, which is how
            // callers see failure or cancellation.
            switch (stageResult)
            {
                case GBSP_RETVAL.GBSP_ERROR:
                    if (this.OnMessageReceived != null)
                        this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Error, Message = "Error raised by compiling the map." });

                    return string.Empty;

                case GBSP_RETVAL.GBSP_CANCEL:
                    if (this.OnMessageReceived != null)
                        this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Output, Message = "Compilation process cancelled by user." });

                    return string.Empty;
            }

            // Saving also frees the native BSP, so the following stages are given resultFileName
            // instead of the in-memory data.
            stageResult = SaveBsp(resultFileName);
            switch (stageResult)
            {
                case GBSP_RETVAL.GBSP_ERROR:
                    if (this.OnMessageReceived != null)
                        this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Error, Message = "Error raised by saving the basic bsp." });

                    return string.Empty;

                case GBSP_RETVAL.GBSP_CANCEL:
                    if (this.OnMessageReceived != null)
                        this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Output, Message = "Compilation process cancelled by user." });

                    return string.Empty;
            }

            // Visibility is skipped when visParms equals default(VisParms), which is what the
            // optional parameter supplies.
            if (!Equals(visParms, default(VisParms)))
            {
                stageResult = CalculateVisibiliy(resultFileName, visParms);
                switch (stageResult)
                {
                    case GBSP_RETVAL.GBSP_ERROR:
                        if (this.OnMessageReceived != null)
                            this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Error, Message = "Error raised by calculating the visibility." });

                        return string.Empty;

                    case GBSP_RETVAL.GBSP_CANCEL:
                        if (this.OnMessageReceived != null)
                            this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Output, Message = "Compilation process cancelled by user." });

                        return string.Empty;
                }
            }

            // Lighting runs after visibility on the same file and is skipped the same way when
            // lightParms equals its default.
            if (!Equals(lightParms, default(LightParms)))
            {
                stageResult = CalculateRadiosity(resultFileName, lightParms);
                switch (stageResult)
                {
                    case GBSP_RETVAL.GBSP_ERROR:
                        if (this.OnMessageReceived != null)
                            this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Error, Message = "Error raised by calculating the radiosity." });

                        return string.Empty;

                    case GBSP_RETVAL.GBSP_CANCEL:
                        if (this.OnMessageReceived != null)
                            this.OnMessageReceived.Invoke(this, new GbspLibMessageEventArgs { Type = MessageType.Output, Message = "Compilation process cancelled by user." });

                        return string.Empty;
                }
            }

            // Reached only when every stage that ran returned something other than error or
            // cancel.
            return resultFileName;
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// No native call is made here. Dispose only drops the subscribers and callback references
        /// and zeroes the copied table entries; every command after it throws
        /// InvalidOperationException.
        /// </summary>
        public void Dispose()
        {
            // Clearing the flag first makes every command fail its guard before it could reach the
            // zeroed table entries below.
            _isInitialized = false;
            this.OnMessageReceived = null;

            this._errorCb = null;
            this._printCb = null;

            _functionHook.GBSP_Cancel = IntPtr.Zero;
            _functionHook.GBSP_CreateBSP = IntPtr.Zero;
            _functionHook.GBSP_FreeBSP = IntPtr.Zero;
            _functionHook.GBSP_LightGBSPFile = IntPtr.Zero;
            _functionHook.GBSP_SaveGBSPFile = IntPtr.Zero;
            _functionHook.GBSP_UpdateEntities = IntPtr.Zero;
            _functionHook.GBSP_VisGBSPFile = IntPtr.Zero;
        }
        #endregion

        #region External
        /// <summary>
        /// The only statically imported entry point; all other compiler functions are reached
        /// through the table it returns.
        /// </summary>
        [DllImport(CompilerLibrary, EntryPoint = "GBSP_Init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr GBSP_Init(IntPtr hook);
        #endregion
    }
}
