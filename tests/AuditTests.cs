/*
 * Checks the system event log inside the test host. Events are raised at several severities under
 * a class name that is new for each run, then read back by class and app and through SearchEvents
 * with text, severity, app, user and date filters. Every observation is joined into one
 * pipe-separated string, so the whole behaviour is compared with a single expected value.
 */
using System;
using System.Linq;
using Selsania.Flux.Core.Services.Security;
using Selsania.Flux.Core.Systems.Audit;
using Selsania.Flux.Core.Systems.Audit.Quick;
using Selsania.Flux.Core.Systems.Registry;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class AuditTests
	{
		private readonly FluxHost _Host;
		public AuditTests(FluxHost host) { _Host = host; }

		[Fact]
		public void RaisedEventsAreFilteredByTheLoggingSettingsAndFound()
		{
			string result = _Host.Run(() =>
			{
				// A fresh 20-character class name keeps this run's events apart from those of
				// earlier runs in the same database.
				string c = Guid.NewGuid().ToString("N").Substring(0, 20);
				SystemEvents events = new SystemEvents();
				// Raised while LogTrace is off, so the expected output never contains hidden;
				// shown, raised with LogTrace on, is one of the five events counted for the class.
				events.Raise(EventSeverity.Trace, 5, c, "A", "hidden");
				events.Raise(EventSeverity.Information, 5, c, "A", "alpha {0}", "one");
				events.Raise(EventSeverity.Critical, 6, c, "B", "alpha {0}", "two");
				events.Raise(EventSeverity.Error, 6, c, "A", "beta");
				string logTrace;
				// The finally turns LogTrace back off even if the registry read throws, because
				// later raises in this and other tests read the same static setting.
				try
				{
					SystemEventConfiguration.LogTrace = true;
					logTrace = new FluxRegistry(FluxRegistryRoot.ABSOLUTEROOT, "/Events/Logging").GetKey("LogTrace", false).ToString();
					events.Raise(EventSeverity.Trace, 5, c, "C", "shown");
				}
				finally { SystemEventConfiguration.LogTrace = false; }
				Requests.SignIn("admin@flux.local");
				QuickAudit.RaiseInformation(new AuditUser(), c, "Q", "by {0}", "admin");
				int admin = AdministrationSecurity.GetSession().PK_ID;
				Func<SystemEvent[], string> text = list => string.Join(",", list.Select(e => e.Message + ":" + e.Severity + ":" + e.FK_UserID));
				Func<string, EventSeverity, string, DateTime, DateTime, string> search = (t, s, app, from, to) =>
					string.Join(",", events.SearchEvents(t, -1, SearchEventType.All, s, c, app, from, to).Select(e => e.Message).OrderBy(m => m));
				DateTime today = DateTime.Today;
				// The two date searches over tomorrow and over the two days before today both
				// expect nothing, and the user filter with admin's ID expects only the QuickAudit
				// event, with the ID swapped for admin so the expected text stays fixed.
				return logTrace + "|" + text(events.GetEventsForClassApp(c, "A")) + "|" + events.GetEventsForClassApp(c, "").Length
					+ "|" + search("alpha", EventSeverity.Trace, "", today, today) + "|" + search("", EventSeverity.Critical, "", today, today)
					+ "|" + search("", EventSeverity.Trace, "A", today, today) + "|" + search("", EventSeverity.Trace, "", today.AddDays(1), today.AddDays(1))
					+ "|" + search("", EventSeverity.Trace, "", today.AddDays(-2), today.AddDays(-1))
					+ "|" + text(events.SearchEvents("", admin, SearchEventType.All, EventSeverity.Trace, c, "", today, today)).Replace(":" + admin, ":admin");
			});
			Assert.Equal("True|beta:Error:6,alpha one:Information:5|5|alpha one,alpha two|alpha two,beta|alpha one,beta|||by admin:Information:admin", result);
		}
	}
}
