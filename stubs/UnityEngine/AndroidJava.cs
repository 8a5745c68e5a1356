// Stands in for Unity's Android JNI bridge (AndroidJavaClass, AndroidJavaObject). The one Java object the
// code reaches is the player activity (UnityPlayer.currentActivity), played by AndroidBridge.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string className_;

		internal AndroidJavaObject(string className)
		{
			className_ = className;
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			if (className_ == AndroidBridge.PlayerClass && fieldName == "currentActivity"
				&& typeof(FieldType) == typeof(AndroidJavaObject))
				return (FieldType)(object)new AndroidJavaObject(AndroidBridge.ActivityClass);
			throw new System.InvalidOperationException("java.lang.NoSuchFieldError: " + className_ + "." + fieldName);
		}

		public void Call(string methodName, params object[] args)
		{
			if (className_ != AndroidBridge.ActivityClass)
				throw new System.InvalidOperationException("java.lang.NoSuchMethodError: " + className_ + "." + methodName);
			AndroidBridge.Call(methodName, args);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
