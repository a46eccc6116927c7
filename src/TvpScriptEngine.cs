/*
 * Resolves Lua script names to MoonSharp interpreter instances, reads each .lua file once and
 * caches it in a list, then calls named global functions in it with string or number arguments.
 * TvpScriptEngine adds the instrumentFamilyId prefix to a name unless the name starts with "999",
 * finds or loads the matching TvpSingleScript, and passes the call on. Each TvpSingleScript owns
 * its own Script, so globals defined by one file are not visible in another. Exceptions inside
 * TvpSingleScript are shown through DoErrorMessage and then discarded, so callers see only a false
 * load result or a call that had no effect.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Loaders;
using MoonSharp.Interpreter.Serialization.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using SyntaxErrorException = MoonSharp.Interpreter.SyntaxErrorException;

namespace zenvaRex
{
    /// <summary>
    /// Keeps one cached interpreter for each resolved script name. Nothing in this class removes
    /// entries from ScriptList, so once a file is loaded its later changes on disk are not read
    /// again.
    /// </summary>
    public class TvpScriptEngine
    {
        /// <summary>
        /// Single helper instance for every loaded script. TvpSingleScript.LoadScript exposes the
        /// engine's helper, reached through TvpModelMaster.Instance, to Lua as the global
        /// ScriptSystem, so fields set on it from C# are visible to all scripts.
        /// </summary>
        public ScriptHelper scriptHelper = new ScriptHelper();

        public List<TvpSingleScript> ScriptList = new List<TvpSingleScript>();

        /// <summary>
        /// Prefix that the RunFunction methods add to script names; an empty value leaves names
        /// unchanged. Example: with "12", RunFunction_None("Settings", ...) looks for the cached
        /// name "12Settings" and, failing that, loads 12Settings.lua.
        /// </summary>
        public string instrumentFamilyId { get; set; }

        public TvpScriptEngine()
        {
            instrumentFamilyId = "";
        }

        /// <summary>
        /// Returns true when a script with exactly this name, compared case-sensitively, is already
        /// cached or loads now. A failed load leaves the list unchanged, so the next call tries to
        /// read the file again.
        /// </summary>
        public bool LoadScript(string scriptName)
        {
            bool scriptIsLoaded = false;
            foreach (var item in ScriptList)
            {
                if (item.ScriptName == scriptName)
                {
                    scriptIsLoaded = true;
                }
            }

            if (!scriptIsLoaded)
            {
                TvpSingleScript theScript = new TvpSingleScript();
                // A script whose top-level code raised an error is not cached either.
                if (theScript.LoadScript(scriptName))
                {
                    // ScriptName is set only after a successful load. It is the key
                    // GetExistingScript matches on and holds no .lua suffix.
                    theScript.ScriptName = scriptName;
                    ScriptList.Add(theScript);
                    scriptIsLoaded = true;
                }
            }

            return scriptIsLoaded;
        }

        /// <summary>
        /// Linear, case-sensitive search that returns null when the name is absent. The loop keeps
        /// the last match, although LoadScript never adds a second entry with the same name.
        /// </summary>
        public TvpSingleScript GetExistingScript(string scriptName)
        {
            TvpSingleScript foundScript = null;
            foreach (var item in ScriptList)
            {
                if (item.ScriptName == scriptName)
                {
                    foundScript = item;
                }
            }
            return foundScript;
        }

        /// <summary>
        /// Looks in the cache first, then loads and searches again. Null means the file could not
        /// be read or its top-level code failed; callers then skip the call, and the load has
        /// already shown its error.
        /// </summary>
        private TvpSingleScript GetScriptInstance(string scriptName)
        {
            TvpSingleScript theScript = GetExistingScript(scriptName);
            if (theScript == null)
            {
                if (LoadScript(scriptName))
                {
                    theScript = GetExistingScript(scriptName);
                }
            }

            return theScript;

        }
 
        /// <summary>
        /// Every RunFunction overload repeats this naming rule: names beginning with "999" are used
        /// as given, and all others get instrumentFamilyId in front. A null scriptName throws here
        /// before any lookup.
        /// </summary>
        public void RunFunctionS_None(string scriptName, string procedureName, string param1)
        {
            if(! scriptName.StartsWith("999"))
            {
                scriptName = instrumentFamilyId + scriptName;
            }

            TvpSingleScript thisScript = GetScriptInstance(scriptName);
            if (thisScript != null)
            {
                thisScript.RunFunctionS_None(procedureName,param1);
            }

        }

        public void RunFunctionSS_None(string scriptName, string procedureName, string param1, string param2)
        {
            if (!scriptName.StartsWith("999"))
            {
                scriptName = instrumentFamilyId + scriptName;
            }

            TvpSingleScript thisScript = GetScriptInstance(scriptName);
            if (thisScript != null)
            {
                thisScript.RunFunctionSS_None(procedureName, param1, param2);
            }
        }

        public void RunFunctionSSS_None(string scriptName, string procedureName, string param1, string param2, string param3)
        {
            if (!scriptName.StartsWith("999"))
            {
                scriptName = instrumentFamilyId + scriptName;
            }

            TvpSingleScript thisScript = GetScriptInstance(scriptName);
            if (thisScript != null)
            {
                thisScript.RunFunctionSSS_None(procedureName, param1, param2, param3);
            }
        }
     

        /// <summary>
        /// Same flow as the string overloads, except that the int argument reaches Lua as a number
        /// value.
        /// </summary>
        public void RunFunctionSSN_None(string scriptName, string procedureName, string param1, string param2, int param3)
        {
            if (!scriptName.StartsWith("999"))
            {
                scriptName = instrumentFamilyId + scriptName;
            }

            TvpSingleScript thisScript = GetScriptInstance(scriptName);
            if (thisScript != null)
            {
                thisScript.RunFunctionSSN_None(procedureName, param1, param2, param3);
            }
        }


       /// <summary>
       /// Also used for the no-argument hook that ConnectWithDialog runs after the serial port
       /// opens.
       /// </summary>
       public void RunFunction_None(string scriptName, string procedureName)
        {
            if (!scriptName.StartsWith("999"))
            {
                scriptName = instrumentFamilyId + scriptName;
            }

            TvpSingleScript thisScript = GetScriptInstance(scriptName);
            if (thisScript != null)
            {
                thisScript.RunFunction_None(procedureName);
            }

        }

    } //TvpScriptEngine

    /// <summary>
    /// Wraps one interpreter together with the file that filled its globals. Functions are later
    /// looked up by name in those globals.
    /// </summary>
    public class TvpSingleScript
    {
        public string ScriptName;
        public string nextStep { get; set; }

        public Script script = new Script();

        /// <summary>
        /// Reads &lt;name&gt;.lua from the platform script folder as UTF-8 and runs the whole file,
        /// so its function definitions become globals. It then exposes the shared helper as
        /// ScriptSystem. Any exception, whether from file I/O or from Lua, is reported and turns
        /// the result into false.
        /// </summary>
        public bool LoadScript(string scriptName)
        {
            bool loadSuccess = true;
            try
            {
                // Callers pass names without an extension; the extension is only added here.
                scriptName = scriptName + ".lua";
                string scriptCode = File.ReadAllText(
                                System.IO.Path.Combine(TvpPlatformSpecific.ThisScriptLocation(), scriptName),
                                Encoding.UTF8
                            );

                ((ScriptLoaderBase)script.Options.ScriptLoader).ModulePaths = new string[] {
                    TvpPlatformSpecific.ThisScriptLocation() + "/?",
                    TvpPlatformSpecific.ThisScriptLocation() + "/?.lua" };

                // The module search paths are set before this line, so require calls in top-level
                // code resolve against the script folder, first with the name as given and then
                // with .lua added. Top-level code runs here, before the ScriptSystem global below
                // is assigned, so only functions called later can reach the helper.
                script.DoString(scriptCode);

                // These registrations allow instances of these types to be passed into Lua as
                // userdata.
                UserData.RegisterType<ScriptHelper>(InteropAccessMode.Default) ;
                UserData.RegisterType<Controls.FormSectionHeader>(InteropAccessMode.Default) ;
                UserData.RegisterType<Controls.FormEditBox>(InteropAccessMode.Default);
                UserData.RegisterType<Controls.FormComboBox>(InteropAccessMode.Default);
                UserData.RegisterType<Controls.FormCheckBox>(InteropAccessMode.Default);
                UserData.RegisterType<Controls.FormButton>(InteropAccessMode.Default);
                UserData.RegisterType<Controls.FormDatePicker>(InteropAccessMode.Default);
                UserData.RegisterType<Controls.FormGrid>(InteropAccessMode.Default);

                // Wraps the helper owned by the engine at TvpModelMaster.Instance rather than a
                // per-script object, so all scripts share its fields.
                DynValue scriptHelperValue = UserData.Create(TvpModelMaster.Instance.vpScriptEngine.scriptHelper);
                script.Globals["ScriptSystem"] = scriptHelperValue;

            }
            catch (ScriptRuntimeException ex)
            {
                // DecoratedMessage adds the source location of the Lua error to the message text.
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
                loadSuccess = false;
            }
            catch (SyntaxErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
                loadSuccess = false;
            }
            catch (InternalErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
                loadSuccess = false;
            }
            catch (Exception ex)
            {
                // Ordinary exceptions land here, including file errors such as a missing .lua
                // file.
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message);
                loadSuccess = false;
            }
            return loadSuccess;
        }

        /// <summary>
        /// Looks the function up by global name and calls it with one Lua string. Any return values
        /// are discarded, and errors are only displayed.
        /// </summary>
        internal void RunFunctionS_None(string funcName, string sParam1)
        {
            try
            {
                DynValue luaFunction = script.Globals.Get(funcName);
                DynValue param1 = DynValue.NewString(sParam1);

                // If funcName is not defined, luaFunction is nil and Call throws, which lands in the
                // catch below.
                script.Call(luaFunction, param1);
            }
            catch (ScriptRuntimeException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (SyntaxErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (InternalErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (Exception ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message);
            }
        }

        internal void RunFunctionSS_None(string funcName, string sParam1,string sParam2)
        {
            try
            {
                DynValue luaFunction = script.Globals.Get(funcName);
                DynValue param1 = DynValue.NewString(sParam1);
                DynValue param2 = DynValue.NewString(sParam2);

                script.Call(luaFunction, param1,param2);
            }
            catch (ScriptRuntimeException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (SyntaxErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (InternalErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (Exception ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message);
            }
        }

        internal void RunFunctionSSS_None(string funcName, string sParam1, string sParam2, string sParam3)
        {
            try
            {
                DynValue luaFunction = script.Globals.Get(funcName);
                DynValue param1 = DynValue.NewString(sParam1);
                DynValue param2 = DynValue.NewString(sParam2);
                DynValue param3 = DynValue.NewString(sParam3);

                script.Call(luaFunction, param1, param2, param3);
            }
            catch (ScriptRuntimeException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (SyntaxErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (InternalErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (Exception ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message);
            }
        }

        internal void RunFunctionSSN_None(string funcName, string sParam1, string sParam2, int nParam3)
        {
            try
            {
                DynValue luaFunction = script.Globals.Get(funcName);
                DynValue param1 = DynValue.NewString(sParam1);
                DynValue param2 = DynValue.NewString(sParam2);
                // The int becomes a Lua number, which MoonSharp stores as a double.
                DynValue param3 = DynValue.NewNumber(nParam3);

                script.Call(luaFunction, param1, param2, param3);
            }
            catch (ScriptRuntimeException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (SyntaxErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (InternalErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (Exception ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message);
            }
        }



        public void RunFunctionNoParams(string funcName)
        {
            
        }

        /// <summary>
        /// No arguments are passed; inside Lua, any declared parameters are nil.
        /// </summary>
        internal void RunFunction_None(string procedureName)
        {
            try
            {
                DynValue luaFunction = script.Globals.Get(procedureName);
                script.Call(luaFunction);
            }
            catch (ScriptRuntimeException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (SyntaxErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (InternalErrorException ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.DecoratedMessage);
            }
            catch (Exception ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message);
            }
        }
    }

}
