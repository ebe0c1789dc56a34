/*
 * Reaches into a Vision CameraSource by Java reflection to get the Android Camera it holds, so
 * that settings such as the flash can be changed directly. It scans the declared fields for the
 * first one whose type is android.hardware.Camera and returns that field's value, or null when
 * there is no such field.
 */
using System;
using Android.Hardware;
using Android.Runtime;
using Android.Gms.Vision;
using Java.Lang;
using Java.Lang.Reflect;
using Field = Java.Lang.Reflect.Field;

namespace VisionInventory.Droid
{
    public class CameraInfo
    {
        public static Android.Hardware.Camera GetCamera(Android.Gms.Vision.CameraSource cameraSource)
        {
            var cameraSourceJavaObj = cameraSource.JavaCast<Java.Lang.Object>();
            var cameraSourceClass = cameraSourceJavaObj.Class;
            var fields = cameraSourceClass.GetDeclaredFields();

            foreach (var field in fields)
            {
                if (field.Type.CanonicalName.Equals("android.hardware.Camera", StringComparison.OrdinalIgnoreCase))
                {
                    // Access is enabled so that Get can read the field whatever its declared
                    // visibility.
                    field.Accessible = true;
                    var camera = (Android.Hardware.Camera)field.Get(cameraSourceJavaObj);
                    return camera;
                }
            }

            return null;
        }
    }
}
