/*
 * Copies private stream and HDCP information into remoting DTOs field by field. The stream
 * conversion converts each HDCP entry, and each entry converts its stream ID type, so one call
 * converts the whole nested structure.
 */
using SV2.Device.Remoting.Types.Core;
using SV2.WebServiceModel.Private;
using System;
using System.Linq;

namespace SV2.Device.ServiceInterface.Core
{
    public static class StreamInformationExtensions
    {
        public static StreamInformation ToDTO(this StreamPrivateInformation streamInfo)
        {
            // A null HDCP list stays null rather than becoming an empty array; streamInfo itself
            // must not be null.
            return new StreamInformation
            {
                Uri = streamInfo.Uri,
                IsHDCP = streamInfo.IsHDCP,
                HDCPInformationList = streamInfo.HDCPInformationList?.Select(p => p.ToDTO()).ToArray(),
                NetChannelPort = streamInfo.NetChannelPort,
                IsLowLatency = streamInfo.IsLowLatency
            };
        }

        public static HDCPInformation ToDTO(this PrivateHDCPInformation hdcpInfo)
        {
            // A null StreamIDType maps to null instead of an empty DTO.
            return new HDCPInformation
            {
                PortIndex = hdcpInfo.PortIndex,
                ModuleId = hdcpInfo.ModuleId,
                HDCPVersion = hdcpInfo.HDCPVersion,
                StreamIDType = hdcpInfo.StreamIDType?.ToDTO()
            };
        }

        public static HDCPStreamIDType ToDTO(this PrivateHDCPStreamIDType streamIDType)
        {
            return new HDCPStreamIDType
            {
                Type = streamIDType.Type
            };
        }
    }
}
