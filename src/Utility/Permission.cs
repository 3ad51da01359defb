/*
 * Checks one runtime permission or a set of them, requests those not yet granted, and returns the
 * resulting statuses. When a permission is still refused, it shows an alert on the current main
 * page whose Settings button opens the app settings. If there is no application or main page, the
 * alert is skipped and the statuses are returned as they are.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MivoTro.Utility
{
	public static class Permission
	{
		public static async Task<PermissionStatus> Checker(Plugin.Permissions.Abstractions.Permission permission)
		{
			var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
			var requestPermission = false;

			// On iOS, a Denied status is returned at once after the settings alert, with no new
			// request. On other platforms it leads to a request.
			if (permissionStatus == PermissionStatus.Denied)
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					var title = $"{permission} Permission";
					var question = $"The {permission} permission is required. Please go into Settings and turn on {permission} for the app.";

					var task = Application.Current?.MainPage?.DisplayAlert(title, question, "Settings", "Maybe Later");
					if (task is null) return permissionStatus;

					// DisplayAlert yields true when the accept button, here "Settings", is
					// pressed.
					if (await task) CrossPermissions.Current.OpenAppSettings();

					return permissionStatus;
				}
				else
				{
					requestPermission = true;
				}
			}

			// Covers Denied off iOS and every other non-Granted status, such as Unknown, on any
			// platform.
			if (requestPermission || permissionStatus != PermissionStatus.Granted)
			{
				var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(permission);
				// If the request result lacks this permission, the status from the first check is
				// returned.
				if (!permissionResults.ContainsKey(permission)) return permissionStatus;

				permissionStatus = permissionResults[permission];

				//User denied
				if (permissionResults[permission] != PermissionStatus.Granted)
				{
					permissionStatus = permissionResults[permission];

					var title = "Permission(s) denied";
					var question = $"{permission} permission is required to continue next action. Turn on the permission manually from \"Settings\".";

					var task = Application.Current?.MainPage?.DisplayAlert(title, question, "Settings", "Maybe Later");
					if (task is null) return permissionStatus;

					if (await task) CrossPermissions.Current.OpenAppSettings();

					return permissionStatus;
				}
			}

			return permissionStatus;
		}

		public static async Task<Dictionary<Plugin.Permissions.Abstractions.Permission, PermissionStatus>> Checker(Dictionary<Plugin.Permissions.Abstractions.Permission, PermissionStatus> permissions)
		{
			// Only the keys of the argument are used. Its status values are ignored and replaced
			// by freshly checked ones.
			if (permissions is null || permissions.Count() < 1) return null;

			var resultPermissions = new Dictionary<Plugin.Permissions.Abstractions.Permission, PermissionStatus>();

			//Check existing permissions
			foreach (var permission in permissions.Keys)
			{
				var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
				resultPermissions.Add(permission, permissionStatus);
			}

			var requestPermission = false;

			//Not required permission exists
			if (resultPermissions.Any(x => x.Value != PermissionStatus.Granted))
			{
				//Deny before, to request to show the alert
				if (Device.RuntimePlatform == Device.iOS && !resultPermissions.Any(x => x.Value == PermissionStatus.Unknown))
				{
					return await RequestToOpenAppSettings(resultPermissions);
				}
				else
				{
					requestPermission = true;
				}
			}

			if (requestPermission || resultPermissions.Any(x => x.Value != PermissionStatus.Granted))
			{
				// Every key is requested, including those already granted.
				var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(permissions.Keys.ToArray());
				if (permissionResults is null || permissionResults.Count() < 1)
				{
					return resultPermissions;
				}

				// From here on, the request results replace the checked statuses.
				resultPermissions = permissionResults;
				if (resultPermissions.Any(x => x.Value != PermissionStatus.Granted))
				{
					return await RequestToOpenAppSettings(resultPermissions);
				}
			}

			return resultPermissions;
		}

		private static async Task<Dictionary<Plugin.Permissions.Abstractions.Permission, PermissionStatus>> RequestToOpenAppSettings(Dictionary<Plugin.Permissions.Abstractions.Permission, PermissionStatus> permissions)
		{
			var title = "Permission(s) denied";
			var question = new System.Text.StringBuilder();
			question.AppendLine("Without below permission(s), the app is unable to offer all features.");
			question.AppendLine();
			foreach (var permission in permissions)
			{
				// Every permission in the dictionary is listed, including granted ones.
				question.AppendLine(permission.Key.ToString());
			}
			question.AppendLine();
			question.AppendLine("Turn on the permission(s) manually from \"Settings\".");
			question.AppendLine();

			var task = Application.Current?.MainPage?.DisplayAlert(title, question.ToString(), "Settings", "Maybe Later");
			if (task is null) return permissions;

			if (await task) CrossPermissions.Current.OpenAppSettings();

			// The same dictionary is returned whichever button is pressed.
			return permissions;
		}
	}
}
