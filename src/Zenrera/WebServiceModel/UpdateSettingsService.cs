/*
 * Reboot is a POST whose Action flag defaults to true, answered by an UpdateResponse wrapping a
 * CommandResult.
 */
using ServiceStack;
using Zenrera.Types;

namespace Zenrera.WebServiceModel
{
  [Route("/api/v1/system/reboot", "POST")]
  public class RebootRequest : IReturn<UpdateResponse>
  {
    public bool Action { get; set; } = true;
  }

  public class UpdateResponse
  {
    public CommandResult Result { get; set; }
  }
}
