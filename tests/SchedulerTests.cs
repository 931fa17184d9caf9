/*
 * Tests the scheduler's Tasks manager. Tasks are built from DataTable rows, saved, and read back
 * field by field. They are then listed by default, by name descending and by ExecuteNext, filtered
 * to due tasks, and deleted. Names share a GUID prefix so that only this test's rows are compared.
 */
using System;
using System.Data;
using System.Linq;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.Scheduler;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class SchedulerTests
	{
		private readonly FluxHost _Host;
		public SchedulerTests(FluxHost host) { _Host = host; }

		[Fact]
		public void TasksAreSavedListedSortedAndDue()
		{
			string result = _Host.Run(() =>
			{
				string p = Guid.NewGuid().ToString("N");
				// The current time cut down to the whole hour, used as the base for every
				// ExecuteNext and ExpireTask value.
				DateTime now = DateTime.Now.Date.AddHours(DateTime.Now.Hour);
				DataTable table = new DataTable();
				string[] cols = "PK_ID,TaskName,ExecuteNext,Finished,Frequency,Interval,TimesRemaining,Execute,TaskExpires,ExpireTask".Split(',');
				Type[] types = { typeof(int), typeof(string), typeof(DateTime), typeof(bool), typeof(int), typeof(int), typeof(int), typeof(string), typeof(bool), typeof(DateTime) };
				for (int i = 0; i < cols.Length; i++) table.Columns.Add(cols[i], types[i]);
				// Values follow the column order above, with Frequency 2, Interval 3,
				// TimesRemaining 4 and ExpireTask one hour ago. An id of -1 marks a new task, and
				// an existing id makes Save update it.
				Func<string, int, bool, bool, int, Task> make = (name, hours, finished, expires, id) => new Task(table.Rows.Add(id, p + name, now.AddHours(hours), finished, 2, 3, 4, "Run" + name, expires, now.AddHours(-1)));
				Tasks tasks = new Tasks();
				Task[] made = { make("b", -2, false, false, -1), make("a", 1, false, false, -1), make("c", -3, true, false, -1), make("d", -4, false, true, -1) };
				foreach (Task t in made) tasks.Save(t);
				// Reuses made[0]'s id, so b is overwritten as b2 at five hours ago. That is why
				// reading made[0] returns b2, and why the four deletes below remove every row.
				tasks.Save(make("b2", -5, false, false, made[0].PK_ID));
				Func<Task[], string> mine = list => string.Join(",", list.Where(t => t.TaskName.StartsWith(p)).Select(t => t.TaskName.Substring(p.Length)));
				Task read = tasks.GetTaskByID(made[0].PK_ID);
				string fields = read.TaskName.Substring(p.Length) + "," + (read.ExecuteNext == now.AddHours(-5)) + "," + read.Finished + "," + read.Frequency + "," + read.Interval
					+ "," + read.TimesRemaining + "," + read.Execute + "," + read.TaskExpires + "," + (read.ExpireTask == now.AddHours(-1));
				// Expected orders are a,b2,c,d by default, then d,c,b2,a, and by time
				// b2(-5h),d(-4h),c(-3h),a(+1h). Only b2 is due: a is in the future, c is finished,
				// and d has TaskExpires set with an ExpireTask already past.
				string lists = mine(tasks.GetAllTasks()) + "|" + mine(tasks.GetAllTasks(TaskSortOrder.TaskName, DataSortDirection.DESCENDING)) + "|" + mine(tasks.GetAllTasks(TaskSortOrder.ExecuteNext)) + "|" + mine(tasks.GetDueTasks());
				foreach (Task t in made) tasks.DeleteByID(t.PK_ID);
				return fields + "|" + lists + "|" + (tasks.GetTaskByID(made[0].PK_ID) == null) + "," + mine(tasks.GetAllTasks()).Length;
			});
			Assert.Equal("b2,True,False,HOURS,3,4,Runb2,False,True|a,b2,c,d|d,c,b2,a|b2,d,c,a|b2|True,0", result);
		}
	}
}
