/*
 * Compiles source text at run time into in-memory assemblies and calls into them by reflection.
 * The constructor picks a CodeDom provider and builds one set of compiler parameters that every
 * compile shares. Compile stores only scripts that compiled without errors, keyed by a string. The
 * keyed Execute, ExecuteMethod and ExecuteStaticMethod overloads first make a script current and
 * then call the four-argument Execute. The keyless overloads run against whichever script was made
 * current last, so a keyed call or the keyless Compile must come first. Failures are rethrown
 * wrapped in an Exception whose message names the method.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.VisualBasic;
using Microsoft.CSharp;
using Microsoft.JScript;

namespace IxtaLia
{
	[Serializable]
	public class DSCompiler
	{
		public enum Languages
		{
			VB,
			CSharp,
			JScript
		}

		#region Class Variables

		/// <summary>
		/// Holds a script's key, its source and its compile results; because it is a struct, each
		/// cast out of the list yields a copy.
		/// </summary>
		private struct Script
		{
			public string m_sKey;
			public string m_sCode;
			public CompilerResults m_oCompiledCode;
		}

		/// <summary>
		/// Script that the keyless execute overloads run against; until one is set, its results are
		/// null, so executing fails with a wrapped exception.
		/// </summary>
		private Script m_oCurrentCode;

		private DSSortedList m_oScripts = new DSSortedList(); //using DSSortedList because you can derive from it.  
		private CodeDomProvider m_oProvider = null;
		private ICodeCompiler m_oCompiler = null;
		/// <summary>
		/// Shared by every compile, so references added through AddReference apply to all later
		/// compiles.
		/// </summary>
		private CompilerParameters m_oParam = null;
		#endregion


		/// <summary>
		/// A value outside the three enum members leaves the provider null, so CreateCompiler
		/// throws, and the constructor rethrows that wrapped.
		/// </summary>
		public DSCompiler(Languages nLanguage)
		{
			try
			{
				if (nLanguage == Languages.CSharp)
				{
					m_oProvider = new CSharpCodeProvider();
				}
				else if (nLanguage == Languages.JScript)
				{
					m_oProvider = new JScriptCodeProvider();
				}
				else if (nLanguage == Languages.VB)
				{
					m_oProvider = new VBCodeProvider();
				}
				m_oCompiler = m_oProvider.CreateCompiler();
				m_oParam = new CompilerParameters();
				m_oParam.GenerateExecutable = false;
				// The assembly is produced in memory with no executable, and CompiledAssembly
				// hands it back loaded.
				m_oParam.GenerateInMemory = true;
				m_oParam.IncludeDebugInformation = false;
			}
			catch (Exception exp) {throw new Exception("IxtaLia.DSCompiler.DSScripts", exp);}
		}

		/// <summary>
		/// Scripts already compiled are not affected; only later compiles see the new reference.
		/// </summary>
		public void AddReference (string sReference)
		{
			try
			{
				m_oParam.ReferencedAssemblies.Add(sReference);
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.DSScripts", exp);}
		}

		/// <summary>
		/// Returns null for an unknown key rather than throwing.
		/// </summary>
		public string GetCode (string sKey)
		{
			string sReturn = null;
			try
			{
				if (m_oScripts.ContainsKey(sKey))
				{
					sReturn = ((Script)m_oScripts.GetByKey(sKey)).m_sCode;
				}				
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.GetCode", exp);}
			return sReturn;
		}

		/// <summary>
		/// Returns null for an unknown key; if the class name is not found in the assembly,
		/// CreateInstance receives null and throws. The type needs a public parameterless
		/// constructor.
		/// </summary>
		public object GetClassInstance(string sCodeKey, string sClassName)
		{
			Script tmpItem;
			Type oType;
			object oReturn = null;

			try
			{
				if (m_oScripts.ContainsKey(sCodeKey))
				{
					tmpItem = (Script)m_oScripts.GetByKey(sCodeKey);
					oType = tmpItem.m_oCompiledCode.CompiledAssembly.GetType(sClassName);
					oReturn = Activator.CreateInstance(oType);
				}
				else
				{
					oReturn = null;
				}
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.GetClassInstance", exp);}
			return oReturn;
		}


		/// <summary>
		/// On failure the current script is left as it was.
		/// </summary>
		public bool Compile(string sCode, ref CompilerErrorCollection oErrors)
		{
			string sKey = "";
			bool bReturn = true;
			try
			{
				sKey = DSMisc.GetGUID("Code");
				bReturn = this.Compile(sKey, sCode, ref oErrors);
				// The generated key is not returned, so the script is made current for the
				// overloads that take no key.
				if (bReturn)
				{
					m_oCurrentCode = (Script)m_oScripts.GetByKey(sKey);
				}
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.Compile", exp);}
			return bReturn;
		}

		/// <summary>
		/// An existing script under the key is removed before compiling, so a failed compile leaves
		/// nothing under that key. The Errors collection also holds warnings, so a warning alone
		/// makes this return false and keeps the script out of the list; oErrors is null on
		/// success.
		/// </summary>
		public bool Compile(string sKey, string sCode, ref CompilerErrorCollection oErrors)
		{
			Script tmpItem;
			bool bReturn = true;
			try
			{
				oErrors = null;
				if (m_oScripts.ContainsKey(sKey))
				{
					m_oScripts.Remove(sKey);
				}
				tmpItem.m_sKey = sKey;
				tmpItem.m_sCode = sCode;
				tmpItem.m_oCompiledCode = m_oCompiler.CompileAssemblyFromSource(m_oParam, sCode);
				bReturn = (tmpItem.m_oCompiledCode.Errors.Count == 0);
				if (bReturn == false)
				{ 
					oErrors = tmpItem.m_oCompiledCode.Errors;
				}
				else 
				{
					m_oScripts.Add(sKey, tmpItem);
				}
			}		
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.Compile", exp);}
			return bReturn;
		}

		/// <summary>
		/// The chosen script stays current after the call, and the null instance limits the invoke
		/// to static methods.
		/// </summary>
		public bool ExecuteStaticMethod(string sCodeKey, string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
		{
			bool bReturn = true;
			try
			{
				m_oCurrentCode = (Script)m_oScripts.GetByKey(sCodeKey);
				bReturn = this.Execute(null, sFunctionClass, sFunctionCall, oaFunctionArguments);
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.ExecuteStaticMethod", exp);}
			return bReturn; 
		}

		public bool ExecuteStaticMethod(string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
		{
			bool bReturn = true;
			try
			{
				bReturn = this.Execute(null, sFunctionClass, sFunctionCall, oaFunctionArguments);
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.ExecuteStaticMethod", exp);}
			return bReturn; 
		}

		/// <summary>
		/// The class name comes from the instance's runtime type, so the instance must be of a type
		/// defined in the script's assembly.
		/// </summary>
		public bool ExecuteMethod(string sCodeKey, object oInstance, string sFunctionCall, object[] oaFunctionArguments)
		{
			bool bReturn = true;
			try
			{
				m_oCurrentCode = (Script)m_oScripts.GetByKey(sCodeKey);
				bReturn = this.Execute(oInstance, oInstance.GetType().FullName, sFunctionCall, oaFunctionArguments);
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.ExecuteMethod", exp);}
			return bReturn; 
		}

		public bool ExecuteMethod(object oInstance, string sFunctionCall, object[] oaFunctionArguments)
		{
			bool bReturn = true;
			try
			{
				bReturn = this.Execute(oInstance, oInstance.GetType().FullName, sFunctionCall, oaFunctionArguments);
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.ExecuteMethod", exp);}
			return bReturn; 
		}

		public bool Execute(string sCodeKey, object oInstance, string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
		{
			bool bReturn = true;
			try
			{
				m_oCurrentCode = (Script)m_oScripts.GetByKey(sCodeKey);
				bReturn = this.Execute(oInstance, sFunctionClass, sFunctionCall, oaFunctionArguments);
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.Execute", exp);}
			return bReturn;
		}

		/// <summary>
		/// Core of every execute overload: it looks up the class in the current script's assembly
		/// and invokes the member by name. The invoked method's return value is discarded, and a
		/// failure surfaces as an exception whose text keeps only the original message.
		/// </summary>
		public bool Execute(object oInstance, string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
		{
			Assembly oDLL = null;
			Type oMyObjectType = null;
			bool bReturn = true;
			try
			{
				oDLL = m_oCurrentCode.m_oCompiledCode.CompiledAssembly;
				oMyObjectType = oDLL.GetType(sFunctionClass);
				try
				{
					// Static and instance flags are combined so one path serves both kinds of
					// call, depending on whether oInstance is null.
					oMyObjectType.InvokeMember(sFunctionCall, 
						BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.InvokeMethod,
						null,  
						oInstance, 
						oaFunctionArguments);
				}
				catch (Exception exp)
				{
					bReturn = false;
					throw new Exception("The error <" + exp.Message + "> was received when calling <" + sFunctionClass + "." + sFunctionCall + ">");
				}
			}
			catch(Exception exp){throw new Exception("IxtaLia.DSCompiler.Execute", exp);}
			return bReturn;
		}

		#region static methods
		/// <summary>
		/// Takes a CompileErrorCollection and combines them all into on exception.
		/// </summary>
		/// <param name="oErrors">CompileErrorCollection.  Compiled code errors.</param>
		/// <returns>Exception with all the compiler warnings and errors in the inner exceptions.</returns>
		public static Exception ConvertCompileErrorsToExceptions(CompilerErrorCollection oErrors)
		{
			string sReturn = "";
			Exception oReturn = null;
			try
			{
				// Each message wraps the previous exception as its inner one, so the last error is
				// outermost and the first is innermost; an empty collection returns null.
				foreach(CompilerError oErr in oErrors)
				{   
					sReturn = "Line "+oErr.Line+".  ";
					if (oErr.IsWarning) 
					{
						sReturn += "Warning "; 
					}
					else 
					{
						sReturn += "Error ";
					}

					sReturn = sReturn + oErr.ErrorNumber +":  "+oErr.ErrorText+"      ("+oErr.FileName+")";
					oReturn = new Exception(sReturn, oReturn);
				}
			}
			catch (Exception exp) {throw new Exception("IxtaLia.DSCompiler.Execute", exp);}
			return oReturn;
				
		}



		/// <summary>
		/// Creates an instance of the first type, in the order GetTypes returns them, that
		/// implements the named interface (name matched ignoring case), and returns null if none
		/// does.
		/// </summary>
		public static object FindInterface(Assembly oDLL, string oInterfaceName)
		{
			object oReturn = null;
			try
			{
				foreach (Type type in oDLL.GetTypes())
				{
					if (type.GetInterface(oInterfaceName, true) != null)
					{
						oReturn = oDLL.CreateInstance(type.FullName);
						break;
					}
				}
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.FindInterface", exp);}
			return oReturn;
		}

		#endregion	

		#region Getters/Setters

		/// <summary>
		/// Unlike GetCode, an unknown key throws here instead of returning null.
		/// </summary>
		public CompilerResults CompiledCode(string sKey)  // You can Get the compiled code this way, but you cannot set it
		{
			Script tmpItem;
			CompilerResults oReturn = null;
			try
			{
				if(m_oScripts.ContainsKey(sKey))
				{
					tmpItem = (Script)m_oScripts.GetByKey(sKey);
					oReturn = tmpItem.m_oCompiledCode;
				}
				else
				{
					throw new Exception("Unable to locate script with key <" + sKey + ">.");
				}
			}
			catch (Exception exp){throw new Exception("IxtaLia.DSCompiler.CompiledCode", exp);}
			return oReturn;
		}
		#endregion
	}
}
