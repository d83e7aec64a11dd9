/*
 * Request whose StatisticsMark starts at zero when constructed.
 */
namespace Zenrera.WebServiceModel
{
	using ServiceStack;

	public class ContextRequest
	{
		public ContextRequest()
		{
			this.StatisticsMark = 0;
		}

		public long StatisticsMark { get; set; }
	}
}
