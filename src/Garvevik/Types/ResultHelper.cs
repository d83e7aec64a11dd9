/*
 * Wraps an existing result in a new outer result tagged with another source. The wrapper keeps the
 * serial number and outcome and links the original as InnerResult, so the cause chain stays
 * intact.
 */
using Autofac.Util;

namespace Garvevik.Types
{
  public static class ResultHelper
  {
    public static LowLevelResult NestInLowLevelResult(LowLevelResult innerResult, ResultSource outerSource)
    {
      LowLevelResult lowLevelResult = new LowLevelResult(innerResult.SerialNumber, innerResult.Error, outerSource);
      lowLevelResult.InnerResult = innerResult;
      return lowLevelResult;
    }

    public static DeviceResult NestInDeviceResult(LowLevelResult innerResult, ResultSource outerSource)
    {
      // The low-level outcome is reduced to Success or the generic Error value based on IsSuccess;
      // the specific error stays reachable through InnerResult.
      DeviceResult deviceResult = new DeviceResult(innerResult.SerialNumber, innerResult.IsSuccess ? ResultValue.Success : ResultValue.Error, outerSource);
      deviceResult.InnerResult = innerResult;
      return deviceResult;
    }

    public static DeviceResult NestInDeviceResult(DeviceResult innerResult, ResultSource outerSource)
    {
      DeviceResult deviceResult = new DeviceResult(innerResult.SerialNumber, innerResult.Value, outerSource);
      deviceResult.InnerResult = innerResult;
      return deviceResult;
    }
  }
}
