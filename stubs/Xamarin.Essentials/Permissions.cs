// Device stand-in for Xamarin.Essentials Permissions: each permission answers the status this
// device holds for it, Granted unless a test, or the ESSENTIALS_DENIED setting (a comma-separated
// list of permission names), says otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        static readonly Dictionary<Type, PermissionStatus> answers = new Dictionary<Type, PermissionStatus>();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                if (answers.TryGetValue(GetType(), out var status))
                    return Task.FromResult(status);
                var denied = (Environment.GetEnvironmentVariable("ESSENTIALS_DENIED") ?? string.Empty).Split(',').Select(s => s.Trim());
                return Task.FromResult(denied.Contains(GetType().Name) ? PermissionStatus.Denied : PermissionStatus.Granted);
            }

            // The user is asked; on this device the answer is the status held for the permission.
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class Camera : BasePermission { }

        public class StorageRead : BasePermission { }

        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        /// <summary>
        /// Sets what this device answers for a permission, as the user would in the system settings.
        /// </summary>
        public static void Answer<TPermission>(PermissionStatus status) where TPermission : BasePermission =>
            answers[typeof(TPermission)] = status;
    }
}
