/*
 * Exposes the notification system as an ASMX SOAP service. Each web method gets a
 * SystemNotification for the caller's credentials from SystemNotificationFactory, forwards its
 * arguments to the method of the same name, and disposes the instance when that call returns.
 * Results with a value go through GetPayload, which binary-serializes them into the byte array of
 * a WebServicePayload, so clients must deserialize that array to recover the int, bool, Message,
 * Template or collection. Each method times its work with Log.TraceIn and TraceOut under
 * SystemNotification.ServiceLoggingCategory. Exceptions of type BaseException pass through
 * unchanged, and any other exception is replaced by a SystemNotificationException.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;

using BrariVan.Utility.Common;
using BrariVan.Utility.Common.Logging;

using BrariVan.Framework.ErrorHandling;

using BrariVan.Core.FileStorage;


namespace BrariVan.Core.SystemNotification
{
    /// <summary>
    /// The namespace given here qualifies the SOAP messages and WSDL this class produces, so
    /// generated client proxies must use the same value.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [System.Diagnostics.DebuggerNonUserCode]
    [WebServiceBinding(ConformsTo = WsiProfiles.None)]
    public class SystemNotificationWebService : WebService
    {
        /// <summary>
        /// ASP.NET creates a new instance per request through this public parameterless
        /// constructor, so nothing held on the instance survives between calls.
        /// </summary>
        public SystemNotificationWebService()
        {
        }

        #region Service Method


        /// <summary>
        /// Turns any result into the wire format that every value-returning method uses:
        /// BinaryFormatter writes the object graph into a memory stream, and the stream's bytes
        /// become Payload. The object's type must be serializable. If it is not, Serialize throws,
        /// and because that exception is not a BaseException the calling method replaces it with a
        /// SystemNotificationException. For example, an id of 42 becomes a binary-formatter record
        /// of a boxed Int32, not four raw integer bytes.
        /// </summary>
        private WebServicePayload GetPayload(object o)
        {
            WebServicePayload payload = new WebServicePayload();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            // Int and bool results arrive here boxed as object, so after deserializing, the client
            // must cast back to the original type.
            formatter.Serialize(mem, o);
            // ToArray copies the whole written content regardless of the stream's current
            // position, so the stream needs no rewind after Serialize.
            payload.Payload = mem.ToArray();
            return payload;
        }



		#region SendNotification

        /// <returns>The ID of the sent notification message in the database</returns>
        [WebMethod(MessageName = "SendNotificationNotificationEngineTypeengineTypeMessagemessage")]
        public WebServicePayload SendNotification(SecurityCredentials credentials, NotificationEngineType engineType, Message message)
		{
            // Stays null only when an exception escapes, and in that case the method throws
            // instead of returning it.
            WebServicePayload payload = null;
			
			try
			{
                // TraceOut later uses this Stopwatch to log the elapsed time. Because TraceOut
                // sits inside the try, it is skipped whenever any step before it throws.
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				int notificationId;
				
				// A new SystemNotification is created for each call from the caller's credentials.
				// The using block disposes it even when the call inside throws.
				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// This overload picks the engine by its NotificationEngineType value. The next
					// overload picks it by name.
					notificationId = systemNotification.SendNotification(engineType, message);
				}
		
                // Serialization runs after the using block has disposed the notification instance,
                // so only the returned id is carried forward.
                payload = GetPayload(notificationId);			
						
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);
			}
			catch (BaseException)
			{
				// Exceptions from the BaseException hierarchy reach the client as they are, and
				// the bare throw keeps their original stack trace.
				throw;
			}
			catch (Exception exception)
			{
				// Any other failure, including one from the factory, the logging calls or
				// serialization, is handed to a new SystemNotificationException instead of
				// reaching the client as is.
				throw new SystemNotificationException(exception);
			}
            // Reached only after TraceOut has run, so a returned payload always has a matching
            // timing entry.
            return payload;
		}
		#endregion


		#region SendNotification

        /// <returns>The ID of the sent notification message in the database</returns>
        [WebMethod(MessageName = "SendNotificationstringengineNameMessagemessage")]
        public WebServicePayload SendNotification(SecurityCredentials credentials, String engineName, Message message)
		{
            WebServicePayload payload = null;
			
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				int notificationId;
				
				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Same flow as the enumeration overload, except that the engine is chosen by
					// its string name. On the wire the two differ only by their MessageName.
					notificationId = systemNotification.SendNotification(engineName, message);
				}
		
                payload = GetPayload(notificationId);			
						
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
            return payload;
		}
		#endregion
		

		#region ScheduleNotification

        /// <returns>The ID of the queued notification message in the database</returns>
        [WebMethod(MessageName = "ScheduleNotificationstringengineNameMessagemessageDateTimescheduledDate")]
        public WebServicePayload ScheduleNotification(SecurityCredentials credentials, String engineName, Message message, DateTime scheduledDate)
		{
            WebServicePayload payload = null;
			
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				int notificationId;
				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Returns the id of a message queued for scheduledDate instead of sent now.
					// The DateTime is passed on unchanged, with no time-zone conversion in this
					// layer.
					notificationId = systemNotification.ScheduleNotification(engineName, message, scheduledDate);
				}
		
				payload = GetPayload(notificationId);			
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
            return payload;
		}
		#endregion


		#region ScheduleNotification

        /// <returns>The ID of the queued notification message in the database</returns>
        [WebMethod(MessageName = "ScheduleNotificationNotificationEngineTypeengineTypeMessagemessageDateTimescheduledDate")]
        public WebServicePayload ScheduleNotification(SecurityCredentials credentials, NotificationEngineType engineType, Message message, DateTime scheduledDate)
		{
            WebServicePayload payload = null;
			
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				int notificationId;
				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Enumeration counterpart of the name-based scheduling method above, and it
					// returns the queued message's id in the same serialized form.
					notificationId = systemNotification.ScheduleNotification(engineType, message, scheduledDate);
				}
		
				payload = GetPayload(notificationId);			
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
            return payload;
		}
		#endregion


		#region SendQueuedNotification

        /// <summary>
        /// Void operation: nothing is serialized, so the client learns of success only from the
        /// absence of a SOAP fault.
        /// </summary>
        [WebMethod(MessageName = "SendQueuedNotificationNotificationEngineTypeengineTypeQueuedMessagequeuedMessage")]
        public void SendQueuedNotification(SecurityCredentials credentials, NotificationEngineType engineType, QueuedMessage queuedMessage)
		{
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Dispatches an already queued message through the engine chosen by its
					// enumeration value.
					systemNotification.SendQueuedNotification(engineType, queuedMessage);
				}
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
		}	
		#endregion


		#region SendQueuedNotification

        [WebMethod(MessageName = "SendQueuedNotificationstringengineNameQueuedMessagequeuedMessage")]
        public void SendQueuedNotification(SecurityCredentials credentials, String engineName, QueuedMessage queuedMessage)
		{
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);
		
				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Name-based counterpart of the method above, with the same exception handling
					// and no return value.
					systemNotification.SendQueuedNotification(engineName, queuedMessage);
				}
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
		}
		#endregion


        #region SendClientSideMapiMailMessage
        /// <summary>
        /// The MAPI profile name and password are passed straight through to SystemNotification.
        /// This layer neither inspects nor logs them.
        /// </summary>
        [WebMethod(MessageName = "SendClientSideMapiMailMessageMessagemessagestringmapiProfileNamestringmapiProfilePassword")]
        public WebServicePayload SendClientSideMapiMailMessage(SecurityCredentials credentials, Message message, string mapiProfileName, string mapiProfilePassword)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                bool messageSent;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    messageSent = systemNotification.SendClientSideMapiMailMessage(message, mapiProfileName, mapiProfilePassword);
                }
                // The bool result is boxed and binary-serialized, so the client reads back an
                // object holding true or false instead of a SOAP boolean.
                payload = GetPayload(messageSent);			

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion



		#region ValidateMessage

        /// <summary>
        /// Unlike IsValidMessage, this returns nothing. A failed check can reach the client only as
        /// an exception, wrapped unless it is a BaseException.
        /// </summary>
        [WebMethod(MessageName = "ValidateMessageNotificationEngineTypeengineTypeMessagemessage")]
        public void ValidateMessage(SecurityCredentials credentials, NotificationEngineType engineType, Message message)
		{
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					systemNotification.ValidateMessage(engineType, message);
				}
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
		}
		#endregion


		#region ValidateMessage

        [WebMethod(MessageName = "ValidateMessagestringengineNameMessagemessage")]
        public void ValidateMessage(SecurityCredentials credentials, string engineName, Message message)
		{
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Name-based form of the validation above. Both overloads need separate
					// MessageName values because ASMX cannot expose two operations under one name.
					systemNotification.ValidateMessage(engineName, message);
				}
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
		}		
		#endregion


		#region IsValidMessage

        /// <returns>True or false</returns>
        [WebMethod(MessageName = "IsValidMessageNotificationEngineTypeengineTypeMessagemessage")]
        public WebServicePayload IsValidMessage(SecurityCredentials credentials, NotificationEngineType engineType, Message message)
		{
            WebServicePayload payload = null;
			
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				bool isValid;
			
				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Reports the check as a value instead of an exception. The bool is serialized
					// after the notification instance is disposed.
					isValid = systemNotification.IsValidMessage(engineType, message);
				}
		
				payload = GetPayload(isValid);			
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
            return payload;
		}
		#endregion


		#region IsValidMessage

        /// <returns>True or false</returns>
        [WebMethod(MessageName = "IsValidMessagestringengineNameMessagemessage")]
        public WebServicePayload IsValidMessage(SecurityCredentials credentials, string engineName, Message message)
		{
            WebServicePayload payload = null;
			
			try
			{
				Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

				bool isValid;
		
				using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
				{
					// Same as the enumeration overload, with the engine resolved from engineName
					// inside SystemNotification.
					isValid = systemNotification.IsValidMessage(engineName, message);
				}
		
				payload = GetPayload(isValid);			
	
				Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SystemNotificationException(exception);
			}
            return payload;
		}		
		#endregion


        #region GetNotificationMessage

        /// <summary>
        /// Looks the message up by its database id. GetPayload serializes the whole Message object
        /// graph, so every type it references must be serializable.
        /// </summary>
        [WebMethod(MessageName = "GetNotificationMessageintmessageId")]
        public WebServicePayload GetNotificationMessage(SecurityCredentials credentials, int messageId)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                Message message;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    message = systemNotification.GetNotificationMessage(messageId);
                }

                // Whatever GetNotificationMessage returns is serialized as is, with no check in
                // this layer for a missing message.
                payload = GetPayload(message);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion

        #region GetTemplate
        /// <summary>
        /// Besides the credentials, the client sends a DBSession as a SOAP parameter, so it must be
        /// XML-serializable. It is forwarded with the template name and recipient type to
        /// GetTemplate.
        /// </summary>
        [WebMethod(MessageName = "GetTemplateBrariVanCoreDataAccessDBSessionsessionSystemStringtemplateNameSystemInt32recipientType")]
        public WebServicePayload GetTemplate(SecurityCredentials credentials, DBSession session, string templateName, int recipientType)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                Template template;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    template = systemNotification.GetTemplate(session, templateName, recipientType);
                }

                // The Template is serialized with BinaryFormatter, not XML, so the client must
                // deserialize Payload to read its fields.
                payload = GetPayload(template);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion


        #region FindAllContentElementGroupInfos

        /// <summary>
        /// Returns the collection from FindAllContentElementGroupInfos for the given session in a
        /// single payload, with no paging in this layer.
        /// </summary>
        [WebMethod(MessageName = "FindAllContentElementGroupInfosBrariVanCoreDataAccessDBSessionsession")]
        public WebServicePayload FindAllContentElementGroupInfos(SecurityCredentials credentials, DBSession session)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                ContentElementGroupInfoCollection infos;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    infos = systemNotification.FindAllContentElementGroupInfos(session);
                }

                payload = GetPayload(infos);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion


        #region FindAllContentElements

        /// <summary>
        /// Same pattern for content elements themselves rather than group infos: one serialized
        /// ContentElementCollection for the session.
        /// </summary>
        [WebMethod(MessageName = "FindAllContentElementsBrariVanCoreDataAccessDBSessionsession")]
        public WebServicePayload FindAllContentElements(SecurityCredentials credentials, DBSession session)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                ContentElementCollection elements;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    elements = systemNotification.FindAllContentElements(session);
                }

                payload = GetPayload(elements);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion

        #region FindContentElementInfosAvailableForSubject

        /// <summary>
        /// Subject-side lookup. Its body-side twin is FindContentElementInfosAvailableForBody, and
        /// both return a ContentElementInfoCollection.
        /// </summary>
        [WebMethod(MessageName = "FindContentElementInfosAvailableForSubjectBrariVanCoreDataAccessDBSessionsession")]
        public WebServicePayload FindContentElementInfosAvailableForSubject(SecurityCredentials credentials, DBSession session)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                ContentElementInfoCollection infos;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    infos = systemNotification.FindContentElementInfosAvailableForSubject(session);
                }

                payload = GetPayload(infos);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion


        #region FindContentElementInfosAvailableForSubjectByGroup

        /// <summary>
        /// Narrows the subject-side lookup to one group, and contentElementGroupId is forwarded
        /// without validation here.
        /// </summary>
        [WebMethod(MessageName = "FindContentElementInfosAvailableForSubjectByGroupBrariVanCoreDataAccessDBSessionsessionSystemInt32contentElementGroupId")]
        public WebServicePayload FindContentElementInfosAvailableForSubjectByGroup(SecurityCredentials credentials, DBSession session, int contentElementGroupId)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                ContentElementInfoCollection infos;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    infos = systemNotification.FindContentElementInfosAvailableForSubjectByGroup(session, contentElementGroupId);
                }

                payload = GetPayload(infos);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion


        #region FindContentElementInfosAvailableForBody

        /// <summary>
        /// Body-side counterpart of the subject lookup, with the same session-only parameters and
        /// the same payload shape.
        /// </summary>
        [WebMethod(MessageName = "FindContentElementInfosAvailableForBodyBrariVanCoreDataAccessDBSessionsession")]
        public WebServicePayload FindContentElementInfosAvailableForBody(SecurityCredentials credentials, DBSession session)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                ContentElementInfoCollection infos;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    infos = systemNotification.FindContentElementInfosAvailableForBody(session);
                }

                payload = GetPayload(infos);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion


        #region FindContentElementInfosAvailableForBodyByGroup

        /// <summary>
        /// Body-side lookup limited to the group given by contentElementGroupId, mirroring the
        /// subject-side ByGroup method.
        /// </summary>
        [WebMethod(MessageName = "FindContentElementInfosAvailableForBodyByGroupBrariVanCoreDataAccessDBSessionsessionSystemInt32contentElementGroupId")]
        public WebServicePayload FindContentElementInfosAvailableForBodyByGroup(SecurityCredentials credentials, DBSession session, int contentElementGroupId)
        {
            WebServicePayload payload = null;

            try
            {
                Stopwatch timer = Log.TraceIn(SystemNotification.ServiceLoggingCategory);

                ContentElementInfoCollection infos;
                using (SystemNotification systemNotification = SystemNotificationFactory.GetInstance(credentials))
                {
                    infos = systemNotification.FindContentElementInfosAvailableForBodyByGroup(session, contentElementGroupId);
                }

                payload = GetPayload(infos);

                Log.TraceOut(SystemNotification.ServiceLoggingCategory, timer);

            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SystemNotificationException(exception);
            }
            return payload;
        }
        #endregion

		#endregion
	}
}
