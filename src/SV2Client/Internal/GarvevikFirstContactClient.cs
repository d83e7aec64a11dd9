/*
 * Probes a discovered unit by resolving a REST client for its type URN and address from the
 * Autofac container, then sending an info request bounded by a five-second timeout. It tries for
 * at most three passes. Each pass increments passCounter exactly once, whether client resolution
 * fails, the request fails or the request succeeds. A failed resolution may register the
 * process-wide certificate validator before the next pass. A reply is accepted only when its type
 * URN matches, or differs only in the topology suffix, and its product UUID is not the nil GUID;
 * otherwise the pass is spent and the loop tries again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Garvevik.WebServiceModel;

namespace SV2Client.Internal
{
	internal sealed class GarvevikFirstContactClient : IUnitFirstContactClient, IUnitContactClient
	{
		#region Methods

		#region IUnitFirstContactClient

		public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
		{
			var passCounter = 0;

			do
			{
				IRestWebServiceClient client;
				try
				{
					// The named parameters "urn" and "uri" go to the container registration, and
					// any resolution failure lands in the catch below.
					client = IoCContainer.Instance.Resolve<IRestWebServiceClient>(new NamedParameter("urn", unitTypeUrn), new NamedParameter("uri", uri));
				}
				catch (Exception ex)
				{
					var result = new
					             {
									MatroxDeviceInfo = default(Exception),
                                    GeneralDeviceInfo = ex
					             };

					Log.WarnFormat("{0}{1}GetMatroxDeviceInfo- forced exception: {2}", Log.GetCallSite("GetMatroxDeviceInfo"), Log.Separator, ex);
					
					var exceptions = default(Queue<Exception>);

					// Builds a queue from the failure. An AggregateException yields all of its
					// flattened inner exceptions, a plain exception yields itself, and a wrapped
					// exception yields only its first-level InnerException, so deeper nesting is
					// not inspected.
					if(result.GeneralDeviceInfo is AggregateException aggregateException)
					{
						exceptions = new Queue<Exception>(aggregateException.Flatten().InnerExceptions);
					}
					else if(result.GeneralDeviceInfo.InnerException == default(Exception))
					{
						exceptions = new Queue<Exception>(new[] { result.GeneralDeviceInfo });
					}
					else
					{
						exceptions = new Queue<Exception>(new[] { result.GeneralDeviceInfo.InnerException });
					}

					while(exceptions.Count > 0)
					{
						var exception = exceptions.Dequeue();
						//
						// Found a SslConnection/WebException combination:
						// Register the remote certificate validator
						// and retry once to make the client workable
						//
						if(exception is System.Net.WebException && exception.Message.Contains("SSL/TLS secure channel"))
						{
							// Registering the validator here lets the next pass complete the TLS
							// handshake with the unit's certificate.
							RestWebServiceClientBase.RegisterValidator();
						}
						else if(exception is Garvevik.WebServiceModel.ForbiddenException)
						{
							// Forbidden triggers registration only on the first pass (passCounter
							// 0); on later passes it is dropped without logging.
							if(passCounter == 0)
							{
								RestWebServiceClientBase.RegisterValidator();
								Log.WarnFormat("{0}{1}Forbidden exception; retry", Log.GetCallSite("GetMatroxDeviceInfo"), Log.Separator);
							}
						}
						else
						{
							Log.WarnFormat("{0}{1}Exception not managed: {2}", Log.GetCallSite("GetMatroxDeviceInfo"), Log.Separator, exception);
						}
					}
					// Counts the failed resolution as a pass. In a do-while, continue jumps to the
					// condition, so the loop ends once passCounter reaches 3.
					++passCounter;
					continue;
				}

				// Caps each info request, so three unresponsive passes are bounded to roughly
				// fifteen seconds.
				var minimalRequestTimeout = TimeSpan.FromSeconds(5);

				InfoRequestResponse genericInfo;
				try
				{
					genericInfo = await client.GetAsync(new InfoRequest(), cancellationToken, minimalRequestTimeout).ConfigureAwait(continueOnCapturedContext: false);

					passCounter++;
				}
				catch(Exception ex)
				{
					// A request failure, including cancellation through the token, is logged and
					// spends the pass.
					Log.WarnFormat("{0}{1}ExecutionContext.RestWebServiceClient GetAsync(InfoRequest()) Exception: unit URI {2} resulted in {3} exception ({4})", Log.GetCallSite("ContactUnitAsync"), Log.Separator, uri, ex.GetType().Name, ex.Message);
					passCounter++;
					continue;
				}

				// A different URN is tolerated only when both URNs share the same base. For
				// example, an expected ...AtemOSD:1.W3C_XML_A and a reported
				// ...AtemOSD:1.W3C_XML_B both have a base ending at W3C_XML, so the reply is
				// accepted with an info log. A base that differs or fails to parse spends the
				// pass.
				if(unitTypeUrn != genericInfo.UnitTypeUrn)
				{
					// The base group captures everything up to and including the W3C_XML marker.
					// An optional underscore and trailing text form the topology group. Only the
					// base is compared.
					var parseExpression = new Regex("(?<base>.*urn:schemas-upnp-org:device:AtemOSD:1.W3C_XML)(_(?<topology>.*))?$");

					if(!parseExpression.IsMatch(unitTypeUrn))
					{
						Log.WarnFormat("{0}{1}UpnP service \"{2}\" matched an endpoint that has a different UnitTypeUrn \"{3}\" (expected \"{4}\")", Log.GetCallSite("ContactUnitAsync"), Log.Separator, unitTypeUrn, genericInfo.UnitTypeUrn, unitTypeUrn);
						continue;
					}

					var parsedDetails = parseExpression.Match(unitTypeUrn);
					if(!parsedDetails.Groups["base"].Success)
					{
						Log.WarnFormat("{0}{1}Could not parse unitTypeUrn \"{2}\"", Log.GetCallSite("ContactUnitAsync"), Log.Separator, unitTypeUrn);
						continue;
					}

					// The reported URN must also parse; a reply without a base match spends the
					// pass.
					var otherParsedDetails = parseExpression.Match(genericInfo.UnitTypeUrn);
					if(!otherParsedDetails.Groups["base"].Success)
					{
						Log.InfoFormat("{0}{1}Could not parse unitTypeUrn \"{2}\"", Log.GetCallSite("ContactUnitAsync"), Log.Separator, unitTypeUrn);
						continue;
					}

					if(parsedDetails.Groups["base"].Value != otherParsedDetails.Groups["base"].Value)
					{
						Log.WarnFormat("{0}{1}UpnP service \"{2}\" matched an endpoint that has a different base UnitTypeUrn \"{3}\" (expected \"{4}\")", Log.GetCallSite("ContactUnitAsync"), Log.Separator, unitTypeUrn, parsedDetails.Groups["base"].Value, otherParsedDetails.Groups["base"].Value);
						continue;
					}

					Log.InfoFormat("{0}{1}UpnP service \"{2}\" matched an endpoint that has a different topology UnitTypeUrn \"{3}\" (expected \"{4}\")", Log.GetCallSite("ContactUnitAsync"), Log.Separator, unitTypeUrn, genericInfo.UnitTypeUrn, unitTypeUrn);
				}

				// A ProductUuid equal to the text form of Guid.Empty marks the reply as unusable
				// and spends the pass.
				if(genericInfo.ProductUuid.Equals(Guid.Empty.ToString()))
				{
					Log.WarnFormat("{0}{1}UpnP service \"{2}\" matched an endpoint that has a nil UUID", Log.GetCallSite("ContactUnitAsync"), Log.Separator, unitTypeUrn);
					continue;
				}
				
				// The entry keeps the caller's unitTypeUrn, not the reported one, so a
				// topology-only mismatch still carries the expected URN.
				return new UnitPresenceEntry(
					unitTypeUrn,
					genericInfo.PresentOnNetwork,
					uri,
					genericInfo.ProductUuid);

			} while(passCounter < 3);

			// Reached after three passes with no acceptable reply. Callers see contact failure as
			// an absent entry with an empty UUID.
			Log.ErrorFormat("{0}{1}Unable to retrieve device informations using all methods, giving up", Log.GetCallSite("ContactUnitAsync"), Log.Separator);
			return new UnitPresenceEntry(unitTypeUrn, false, uri, string.Empty);
		}

		#endregion

		#endregion

		#region Fields

		/// <summary>
		/// Used when logging exceptions
		/// </summary>
		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(GarvevikFirstContactClient));

		#endregion
	}
}
