<%@ WebService Language="C#" Class="BrariVan.Core.SystemNotification.SystemNotificationWebService, BrariVan.Core.SystemNotification" %>
