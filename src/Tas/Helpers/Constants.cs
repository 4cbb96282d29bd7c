/*
 * Shared constants for message type codes, error texts, a timeout value and a version string.
 */
namespace Tas.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Type codes are not in declaration order: the custom sync type is 1 and the dynamic SDK
        /// type is 2.
        /// </summary>
        public const int TAS_SDK_MESSAGE = 0;
        public const int TAS_DYNAMIC_SDK_MESSAGE = 2;
        public const int TAS_CUSTOM_SYNC_MESSAGE = 1;
        public const int TAS_CUSTOM_ASYNC_MESSAGE = 3;
        public const int TAS_CUSTOM_ASYNC_HEALTH_CHECK_MESSAGE = 4;
        public const string TAS_TYPE_ERROR_MESSAGE = @"Invalid message type";
        public const string TAS_PARAMETER_ERROR_MESSAGE = @"Invalid parameter";
        public const string TAS_EMPTY_MESSAGE = @"There is no implementation";
        public const string TAS_EXCEPTION_MESSAGE = @"Exception occurred in onMessage - ";
        public const int TIME_OUT = 5000;
        public const string VERSION = @"1.3.0";
    }
}
