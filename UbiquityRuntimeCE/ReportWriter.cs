/*
 * Writes a bundle as a delimited text report, putting the current culture's list separator between
 * columns. Any existing file at the path is deleted first. A separator line and an eight-column
 * header row come next, then one row for each RouteDescriptor of each MetaRecord. A row's message
 * text is the bundle entry whose Timeout matches the route's Flags, used as a template and filled
 * with the route's Tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

internal static class ReportWriter
{
	public static bool WriteReport(Bundle bundle, string path)
	{
		try
		{
			// A failed delete is only logged; writing still goes ahead and appends to the existing
			// file.
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch (Exception ex)
		{
			Logger.LogError(ex.Message);
		}
		try
		{
			StreamWriter writer = File.AppendText(path);
			using (writer)
			{
				writer.WriteLine(NetUtil.GetSeparatorLine());
				string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
				string header = string.Concat(new string[]
				{
					StringResources.GetResourceString(-1190924531),
					separator,
					StringResources.GetResourceString(-1190924515),
					separator,
					StringResources.GetResourceString(-1190924305),
					separator,
					StringResources.GetResourceString(-1190924289),
					separator,
					StringResources.GetResourceString(-1190924343),
					separator,
					StringResources.GetResourceString(-1190924329),
					separator,
					StringResources.GetResourceString(-1190924354),
					separator,
					StringResources.GetResourceString(-1190924402)
				});
				writer.WriteLine(header);
				List<TimedMessage> messages = bundle.Entries;
				foreach (MetaRecord record in bundle.Records)
				{
					foreach (RouteDescriptor route in record.Tags)
					{
						string format = string.Empty;
						// With no matching entry the template stays empty, so the message column
						// is empty.
						if (messages.Exists((TimedMessage message) => message.Timeout == route.Flags))
						{
							format = messages.Find((TimedMessage message) => message.Timeout == route.Flags).Message;
						}
						string text = string.Format(format, route.Tags.ToArray());
						// Subtracts each record time's offset, then adds the route target's
						// offset. For example, a start of 10:00 with offset +02:00 becomes 08:00,
						// and with a target offset of -05:00 the row shows 03:00.
						DateTime start = record.Start.DateTime.Subtract(record.Start.Offset);
						DateTime end = record.End.DateTime.Subtract(record.End.Offset);
						start = start.Add(route.Target.Offset);
						end = end.Add(route.Target.Offset);
						string line = string.Concat(new string[]
						{
							record.Title,
							separator,
							record.Author,
							separator,
							record.Summary,
							separator,
							record.Url,
							separator,
							start.ToString(StringResources.GetResourceString(-1190924386)),
							separator,
							end.ToString(StringResources.GetResourceString(-1190924386)),
							separator,
							text,
							separator,
							route.Target.DateTime.ToString(StringResources.GetResourceString(-1190924386))
						});
						writer.WriteLine(line);
					}
				}
				writer.Close();
			}
		}
		catch (Exception ex)
		{
			Logger.LogError(ex.Message);
			// Returns false only when opening or writing the file fails; a failed delete on its
			// own still returns true.
			return false;
		}
		return true;
	}
}
