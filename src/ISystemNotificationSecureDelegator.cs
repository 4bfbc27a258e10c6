/*
 * Declares the contract for a notification service where every send, validate and lookup call
 * takes SecurityCredentials first. Most operations come in pairs that pick the engine either by
 * the NotificationEngineType enum or by an engine name string. Template and content element
 * lookups also take a caller-supplied DBSession, while message operations do not. Lifecycle hooks
 * (OnInit, OnReinit, OnRegister, OnDispose, OnRelease) sit alongside IDisposable, and Host, Port
 * and IsRunning expose the endpoint and running state.
 */
using System;

using BrariVan.Framework.Component;
using BrariVan.Core.Configuration;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Credential;
using BrariVan.Utility.Encryption;
using BrariVan.Core.DataAccess;

namespace BrariVan.Core.SystemNotification
{
    public interface ISystemNotificationSecureDelegator : IDisposable
    {
        InstanceInformation GetInstanceInformation();
        
        Boolean IsRunning { get; }
        String Host { get; set; }
        Int32 Port { get; set; }

        /// <summary>
        /// Sends right away with the engine chosen by enum; the overload below takes the engine's
        /// name instead.
        /// </summary>
        Int32 SendNotification(SecurityCredentials credentials, NotificationEngineType engineType, Message message);

        Int32 SendNotification(SecurityCredentials credentials, String engineName, Message message);

        /// <summary>
        /// Like SendNotification, but with a scheduledDate for later delivery.
        /// </summary>
        Int32 ScheduleNotification(SecurityCredentials credentials, String engineName, Message message, DateTime scheduledDate);
        Int32 ScheduleNotification(SecurityCredentials credentials, NotificationEngineType engineType, Message message, DateTime scheduledDate);
        void SendQueuedNotification(SecurityCredentials credentials, NotificationEngineType engineType, QueuedMessage queuedMessage);
        void SendQueuedNotification(SecurityCredentials credentials, String engineName, QueuedMessage queuedMessage);

        /// <summary>
        /// Takes no engine selector; the caller supplies the MAPI profile name and password.
        /// </summary>
        Boolean SendClientSideMapiMailMessage(SecurityCredentials credentials, Message message, String mapiProfileName, String mapiProfilePassword);

        /// <summary>
        /// Validation comes in a void form and a Boolean form, each selectable by enum or name.
        /// </summary>
        void ValidateMessage(SecurityCredentials credentials, NotificationEngineType engineType, Message message);
        void ValidateMessage(SecurityCredentials credentials, String engineName, Message message);
        Boolean IsValidMessage(SecurityCredentials credentials, NotificationEngineType engineType, Message message);
        Boolean IsValidMessage(SecurityCredentials credentials, String engineName, Message message);
        
        Message GetNotificationMessage(SecurityCredentials credentials, Int32 messageId);
        Template GetTemplate(SecurityCredentials credentials, DBSession session, String templateName, Int32 recipientType);

        ContentElementGroupInfoCollection FindAllContentElementGroupInfos(SecurityCredentials credentials, DBSession session);
        ContentElementCollection FindAllContentElements(SecurityCredentials credentials, DBSession session);
        ContentElementInfoCollection FindContentElementInfosAvailableForSubject(SecurityCredentials credentials, DBSession session);
        ContentElementInfoCollection FindContentElementInfosAvailableForSubjectByGroup(SecurityCredentials credentials, DBSession session, Int32 contentElementGroupId);
        ContentElementInfoCollection FindContentElementInfosAvailableForBody(SecurityCredentials credentials, DBSession session);
        ContentElementInfoCollection FindContentElementInfosAvailableForBodyByGroup(SecurityCredentials credentials, DBSession session, Int32 contentElementGroupId);
        
        /// <summary>
        /// initData is typed Object, so this contract does not fix its shape.
        /// </summary>
        void OnInit(Object initData);
        void OnReinit(Object initData);
        void OnRegister();
        void OnDispose();
        void OnRelease();
    }
}
