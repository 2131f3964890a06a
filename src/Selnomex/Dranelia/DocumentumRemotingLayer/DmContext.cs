using System;
using System.Collections;
using log4net;
using System.Reflection;
using Documentum.Interop.DFC;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
	public sealed class DmContext
	{

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		// Singleton per thread.
		[ThreadStatic]
		static Documentum.Interop.DFC.IDfClientX clientX = null;

		[ThreadStatic]
		static Documentum.Interop.DFC.IDfClient localClient = null;

		static DmContext()
		{
			try {
				clientX = new Documentum.Interop.DFC.DfClientX();
				localClient = clientX.getLocalClient();
			}	catch(Exception) {
				clientX = null;
				localClient = null;
			}
		}

		public static void ReleaseClientX()
		{
			// localClient is released only when clientX is non-null; both are nulled either way.
			if(clientX != null)	{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(clientX);
				if(localClient != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(localClient);
			}
			clientX = null;
			localClient = null;
		}

		public static Documentum.Interop.DFC.IDfClientX ClientX
		{
			get	
			{
				if(clientX == null) {
					clientX = new Documentum.Interop.DFC.DfClientX();
				}

				return clientX;
			}
		}

		public static Documentum.Interop.DFC.IDfClient LocalClient
		{
			get 
			{
				if(localClient == null) {
					localClient = ClientX.getLocalClient();
				}
				return localClient;	
			}
		}

		//session manager singleton 
		Documentum.Interop.DFC.IDfSessionManager sessMgr = null;

		//current docbase to use
		string docbaseName = null;

		//authentication details for connecting to docbases if necessary
		string username = null;

		//OS username
		string userosname = null;

		/// <summary>
		/// Key that identify this check.
		/// </summary>
		public static string CHECKED_NODE
		{
			get { return "checkedNode"; }
		}

		/// <summary>
		/// Key that identify this check.
		/// </summary>
		public static string FOLDER_NODE
		{
			get { return "folderNode"; }
		}

		/// <summary>
		/// Holds contextual data that should be made available along the stack.
		/// 
		/// The stack should in theory mean that calls to the documentum layer are almost contemporaneous
		/// the one in front of it, and therefore while getting this is the right thing to be able to do
		/// there is no guarantee that calls that in theory are unrelated won't be clobbered by each
		/// other. Additionally, there is no guarantee that calls that are related in theory are actually
		/// related in fact.
		/// 
		/// As such it is a little iffy to do this, but to make it truley safe, we'd have to pass the
		/// parameters through, and while that would also be more rigerous, it would be harder work and
		/// have a slightly larger footprint.
		/// </summary>
		private Hashtable contextData = new Hashtable();

		public DmContext()
		{
		}

		public Documentum.Interop.DFC.IDfSessionManager SessMgr
		{
			get 
			{
				if(sessMgr == null) {
					sessMgr = LocalClient.newSessionManager();
				}
				return sessMgr;
			}
			set	{ 
				sessMgr = value;	
			}
		}

		public string DocbaseName
		{
			get	{ 
				return docbaseName;	
			}
			set	{ 
				docbaseName = value;	
			}
		}

		public string Username
		{
			get	{ 
				return username;
			}
			set	{ 
				username = value;	
			}
		}

		public string UserOSname
		{
			get	{ 
				return userosname;
			}
			set	{ 
				userosname = value;	
			}
		}

		public Documentum.Interop.DFC.IDfSession Session
		{
			get	{
				// Returns null when no repository is set or the session manager throws; callers
				// must check for null and pass the session back to Release.
				Documentum.Interop.DFC.IDfSessionManager mgr = SessMgr;
				string repository = DocbaseName;

				if(repository == null) {
					return null;
				}

				try	{
					return mgr.getSession(repository);
				} catch (Exception e) {
					log.Warn("Unable to get documentum session", e);	
					return null;
				}
			}
		}

		/// <summary>
		/// Get the session for the specified docbase.
		/// </summary>
		public Documentum.Interop.DFC.IDfSession GetSession(string docbaseName)
		{
			try
			{
				return SessMgr.getSession(docbaseName);
			}
			catch(Exception e)
			{
				log.Error("Error occurred obtaining session for docbase " + docbaseName, e);
				return null;
			}
		}

		public void Release(Documentum.Interop.DFC.IDfSession sess)
		{
			if (sess != null)
			{
				// The session is handed back to its manager before the COM reference is dropped.
				SessMgr.release(sess);
				System.Runtime.InteropServices.Marshal.ReleaseComObject(sess);
			}

		}
		/// <summary>
		/// Add context data 
		/// </summary>
		public void AddContextData(string key, object data)
		{
			if(contextData.Contains(key))
			{
				contextData.Remove(key);
			}

			contextData.Add(key, data);
		}

		/// <summary>
		/// Get the locally added context data keyed on the supplied key parameter.
		/// </summary>
		public object GetContextData(string key)
		{
			return contextData[key];
		}

		/// <summary>
		/// Remove the supplied context data from the hashtable of locally based context data.
		/// </summary>
		public void RemoveContextData(string key)
		{
			if(contextData.Contains(key))
			{
				contextData.Remove(key);
			}
		}

		/// <summary>
		/// Tidy up the local context data hash table and release all objects (just in case they haven't been released)
		/// </summary>
		public void CleanupContextData()
		{
			// Releases the session manager but does not null the field. The context data table is
			// set to null, so the context-data methods fail afterwards.
			if(sessMgr != null)
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(sessMgr);
			}

			if(docbaseName != null)
			{
				docbaseName = null;
			}

			if(username != null)
			{
				username = null;
			}

			contextData.Clear();
			contextData = null;
		}
	}
}
