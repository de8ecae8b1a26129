/*
 * Reports an exception to the device handler first, then logs it with its message as an error.
 */
namespace Pursuit.Core
{
	public static class ExceptionExtensions
	{
		public static void Handle(this System.Exception ex, string errorMessage)
		{
            AppCore.Device.HandleException(ex, errorMessage);
            Logger.Error(errorMessage, ex);
        }	
	}
}
