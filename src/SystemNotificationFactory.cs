namespace BrariVan.Core.SystemNotification {
	using System;

	using BrariVan.Core.Configuration;
	using BrariVan.Core.Credential;
	using BrariVan.Framework.Component;
	using BrariVan.Framework.ErrorHandling;
	using BrariVan.Utility.Common;
	using BrariVan.Utility.Common.Logging;

    [System.Diagnostics.DebuggerNonUserCode]
	public static class SystemNotificationFactory {

		/// <summary>
		/// Guards one-time reading of the deployment configuration and type resolution.
		/// </summary>
		static Object FactoryInitializationLock = new Object();

		static bool _isInitialized = false;
		static string _wrapperImplementationClass;
		static Type _wrapperImplementationClassType;
		static string _configuredInstanceType;

		private static AbstractSystemNotificationObserver _observer;
		private static string _observerClass;
		private static Type _observerClassType;

        /// <summary>
        /// Gets or sets the observer for this instance
        /// </summary>
		private static AbstractSystemNotificationObserver Observer {
			get { return _observer; }
			set { _observer = value; }
		}

		private static void InitializeDeploymentInformation() {
			_wrapperImplementationClass = SystemNotification.ConfigurationManager.DeploymentSpec.ImplementationClass;
			_observerClass = SystemNotification.ConfigurationManager.DeploymentSpec.ObserverClass;

			// Get the instance type, if specified
			//
			_configuredInstanceType = SystemNotification.ConfigurationManager.DeploymentSpec.InstanceType;
		}

		public static bool IsRunning {
			get {
				// Each call builds and initializes a new instance with null credentials.
				SystemNotification instance = GetInstance(null);
				return instance.IsRunning;
			}
		}

		public static InstanceInformation GetInstanceInformation() {
			SystemNotification instance = GetInstance(null);
			InstanceInformation information = instance.GetInstanceInformation();
			return information;
		}

		public static SystemNotification GetInstance(SecurityCredentials credentials) {
			return GetInstance(ComponentInstanceType.Any, credentials, null, 0);
		}

		public static SystemNotification GetInstance(SecurityCredentials credentials, string host, int port) {
			return GetInstance(ComponentInstanceType.Any, credentials, host, port);
		}

		/// <summary>
		/// The first call decides the implementation type for the whole process; later calls reuse
		/// it whatever instance type they request.
		/// </summary>
		private static SystemNotification GetInstance(ComponentInstanceType requestedInstanceType, SecurityCredentials credentials, string host, int port) {

			try {
				// Grab the type of instance
				//
				if(!_isInitialized) {
					lock(FactoryInitializationLock) {
						// The flag is checked twice so only one thread initializes while later
						// calls skip the lock.
						if(!_isInitialized) {
							InitializeDeploymentInformation();
							// Missing configuration throws, and the flag stays false, so the next
							// call tries again.
							if(ValueUtility.IsEmptyOrNullString(_wrapperImplementationClass)) {
								throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Implementation class not specified in configuration.");
							}

							// Determine instance type to use
							//
							string instanceType = ComponentInstanceType.Local.ToString();
							if(ComponentInstanceType.Any == requestedInstanceType) {		// We are allowing configuration to determine the instance
								if(ValueUtility.IsNotEmptyOrNullString(_configuredInstanceType)) {
									instanceType = _configuredInstanceType;
								}
							}
							else {		// We are overriding the configuration
								instanceType = requestedInstanceType.ToString();
							}

							// DEBUG
							Stopwatch stopwatch = Log.TraceIn(SystemNotification.ServiceLoggingCategory);
							// DEBUG

							string[] typeParts = _wrapperImplementationClass.Split(new char[] { ',' });

							// The implementation class name, along with the given instance type (precedence over the configured type) determine instance classname
							//
							string instanceClassName = typeParts[0].Substring(0, typeParts[0].LastIndexOf(".")) + ".SystemNotification" + instanceType + "," + typeParts[1];
							// "A.B.Impl,Asm" with instance type "Local" gives
							// "A.B.SystemNotificationLocal,Asm"; the configured class needs a
							// namespace dot and an assembly part after a comma, or Substring or
							// typeParts[1] throws.
							_wrapperImplementationClassType = Type.GetType(instanceClassName);			// Get the type for this string
							if(_wrapperImplementationClassType == null) {
								throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Cannot load type: " + instanceClassName);
							}

							// Get the observer class
							//
							//If specified, load the observer implementation
							if(ValueUtility.IsNotEmptyOrNullString(_observerClass)) {
								_observerClassType = Type.GetType(_observerClass);
								if(_observerClassType == null) {
									throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, "Cannot load type: " + _observerClass);
								}
							}

							// DEBUG
							Log.TraceOut(SystemNotification.ServiceLoggingCategory, stopwatch);
							// DEBUG

							_isInitialized = true;
						} // end if !_isInitialized (in lock)


					} // end lock
				} // end if _isInitialized not true to start

				// Now that we've got the instance class name, get a new instance of it and cast
				//
				SystemNotification service = null;

				if(_wrapperImplementationClassType != null) {

					// Every call creates a new service instance; only the observer is shared.
					service = (SystemNotification)Activator.CreateInstance(_wrapperImplementationClassType);			// Grab a new instance

					if(ValueUtility.IsNotEmptyOrNullString(host)) {
						service.Host = host;
					}

					// A port of zero or below keeps the default set by the implementation.
					if(port > 0) {
						service.Port = port;
					}

					service.OnInit(credentials);


					if(_observerClassType != null) {
						//Set lazily (the first time it's used) because
						//Activator.CreateInstance is "heavy", and we usually 
						//won't rquire this until initialiaztion of the Observer.
						if(Observer == null) {
							// The check and assignment are not under the lock, so concurrent first
							// calls may create more than one observer, and the last one assigned
							// wins.
							Observer = (AbstractSystemNotificationObserver)Activator.CreateInstance(_observerClassType);
						}

						service.Observer = Observer;
					} // end if observer != null
				} // end if _wrapperImplementationClass is not null

				return service;
			}
			catch(BaseException) {
				// Framework exceptions are rethrown unchanged; everything else is logged and
				// wrapped as a component initialization error.
				throw;
			}
			catch(Exception any) {
				Log.Error(SystemNotification.ServiceLoggingCategory, any);
				throw new SystemNotificationException(any, ErrorCode.ComponentInitializationError);
			}
		}
	}
}
