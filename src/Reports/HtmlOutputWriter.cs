using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SqlScripter.BusinessLogic
{
	/// <summary>
	/// Writes an HTML page: the template (beside the program) with its title and body filled in.
	/// Made without a path, it only collects the body, that ToString gives.
	/// </summary>
	public class HtmlOutputWriter : IDisposable
	{
		public delegate object ValueFormater<T>(T item);

		readonly StringBuilder body = new StringBuilder();
		readonly string path;
		readonly string templateName;
		readonly string title;

		public HtmlOutputWriter()
		{
		}

		public HtmlOutputWriter(string path, string templateName, string title)
		{
			this.path = path;
			this.templateName = templateName;
			this.title = title;
		}

		public void WriteTitle(string text)
		{
			WriteHeading("h1", text, null);
		}

		public void WriteSubTitle(string text, string anchor = null)
		{
			WriteHeading("h2", text, anchor);
		}

		public void WriteSubTitle2(string text, string anchor = null)
		{
			WriteHeading("h3", text, anchor);
		}

		public void WriteSubTitle3(string text, string anchor = null)
		{
			WriteHeading("h4", text, anchor);
		}

		void WriteHeading(string tag, string text, string anchor)
		{
			var id = anchor == null ? "" : " id='" + Encode(anchor) + "'";
			body.AppendLine("<" + tag + id + ">" + Encode(text) + "</" + tag + ">");
		}

		public void WriteHtml(string html)
		{
			body.AppendLine(html);
		}

		/// <summary>A table of keys and values.</summary>
		public void WriteValues(params KeyValueDetails[] values)
		{
			body.AppendLine("<table class='keyvalue'>");
			foreach (var value in values)
			{
				body.AppendLine("<tr><th>" + Encode(value.Key) + "</th><td>" + value.ToHtml() + "</td></tr>");
			}
			body.AppendLine("</table>");
		}

		/// <summary>A table: one column a header, one row an item, each cell the value of its formater.</summary>
		public void WriteValues<T>(string[] headers, IEnumerable<T> items, params ValueFormater<T>[] formaters)
		{
			body.AppendLine("<table>");
			body.Append("<tr>");
			foreach (var header in headers)
			{
				body.Append("<th>" + Encode(header) + "</th>");
			}
			body.AppendLine("</tr>");
			foreach (var item in items)
			{
				body.Append("<tr>");
				foreach (var formater in formaters)
				{
					var value = formater(item);
					body.Append((IsNumber(value) ? "<td class='number'>" : "<td>") + Render(value) + "</td>");
				}
				body.AppendLine("</tr>");
			}
			body.AppendLine("</table>");
		}

		/// <summary>A value as HTML: null empty, whole numbers n0, other numbers n1, text encoded; cells render themselves.</summary>
		public static string Render(object value)
		{
			switch (value)
			{
				case null:
					return "";
				case EnhancedDataCell cell:
					return cell.ToHtml();
				case int _:
				case long _:
				case short _:
				case byte _:
					return ((IFormattable)value).ToString("n0", null);
				case double _:
				case float _:
				case decimal _:
					return ((IFormattable)value).ToString("n1", null);
				default:
					return Encode(value.ToString());
			}
		}

		static bool IsNumber(object value)
		{
			return value is int || value is long || value is short || value is byte || value is double || value is float || value is decimal || value is NonZero;
		}

		public static string Encode(string text)
		{
			return WebUtility.HtmlEncode(text ?? "");
		}

		public override string ToString()
		{
			return body.ToString();
		}

		public void Dispose()
		{
			if (path == null)
				return;

			var template = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, templateName));
			using (var writer = FolderManager.CreateText(path))
			{
				writer.Write(template.Replace("{{title}}", Encode(title)).Replace("{{body}}", body.ToString()));
			}
		}
	}
}
