/*
 * Turns report table cells into HTML fragments. Each subclass keeps a value and wraps its own
 * markup around what HtmlOutputWriter.Render gives for that value. Because Render lets a cell
 * render itself, a cell's value may be another cell and the wrappers nest: a Bold around a
 * TooltipInfo gives a b element around a span. Text that a cell puts straight into markup, such as
 * a tooltip, anchor or path, goes through HtmlOutputWriter.Encode first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlScripter.BusinessLogic
{
	/// <summary>A table cell that renders itself; its value may be another cell.</summary>
	public abstract class EnhancedDataCell
	{
		/// <summary>
		/// Render inserts the returned fragment without encoding it, so each implementation must
		/// encode its own text.
		/// </summary>
		public abstract string ToHtml();
	}

	/// <summary>
	/// WriteValues encodes Key into the row's header cell, and ToHtml renders only Value.
	/// </summary>
	public class KeyValueDetails : EnhancedDataCell
	{
		public KeyValueDetails(string key, object value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; }
		public object Value { get; }

		public override string ToHtml() => HtmlOutputWriter.Render(Value);
	}

	/// <summary>A value with a tooltip; with an anchor, a link to it.</summary>
	public class TooltipInfo : EnhancedDataCell
	{
		readonly object value;
		readonly string tooltip;
		readonly string anchor;

		public TooltipInfo(object value, string tooltip, string anchor = null)
		{
			this.value = value;
			this.tooltip = tooltip;
			this.anchor = anchor;
		}

		public override string ToHtml()
		{
			// Encode turns a single quote into an entity, so the tooltip stays inside the
			// single-quoted title attribute; a null tooltip gives an empty title.
			var title = " title='" + HtmlOutputWriter.Encode(tooltip) + "'";
			// Without an anchor the value sits in a span that only shows the tooltip. With one, it
			// links to the element whose id is the anchor, such as a heading WriteHeading gave
			// that id.
			return anchor == null
				? "<span" + title + ">" + HtmlOutputWriter.Render(value) + "</span>"
				: "<a href='#" + HtmlOutputWriter.Encode(anchor) + "'" + title + ">" + HtmlOutputWriter.Render(value) + "</a>";
		}
	}

	/// <summary>A link to a file, by its path relative to the page.</summary>
	public class FileLink : EnhancedDataCell
	{
		readonly string path;
		readonly object value;

		public FileLink(string path, object value)
		{
			this.path = path;
			this.value = value;
		}

		/// <summary>
		/// Backslashes become forward slashes, so a relative path sub\a.html becomes the href
		/// sub/a.html. A null path gives an empty href.
		/// </summary>
		public override string ToHtml() => "<a href='" + HtmlOutputWriter.Encode((path ?? "").Replace('\\', '/')) + "'>" + HtmlOutputWriter.Render(value) + "</a>";
	}

	public class Bold : EnhancedDataCell
	{
		readonly object value;
		readonly bool bold;

		public Bold(object value, bool bold)
		{
			this.value = value;
			this.bold = bold;
		}

		public override string ToHtml() => bold ? "<b>" + HtmlOutputWriter.Render(value) + "</b>" : HtmlOutputWriter.Render(value);
	}

	/// <summary>A number, blank where it is 0.</summary>
	public class NonZero : EnhancedDataCell
	{
		readonly object number;

		public NonZero(object number)
		{
			this.number = number;
		}

		public override string ToHtml() => Convert.ToDouble(number, CultureInfo.InvariantCulture) == 0 ? "" : HtmlOutputWriter.Render(number);
	}

	/// <summary>A text and a small inline SVG line of the values.</summary>
	public class TextAndSparkLine : EnhancedDataCell
	{
		readonly string text;
		readonly List<double> values;

		public TextAndSparkLine(string text, IEnumerable<double> values)
		{
			this.text = text;
			// Copied into a list once, so Count, Max and Min can each walk it even when the source
			// is a lazy query.
			this.values = values.ToList();
		}

		public override string ToHtml()
		{
			var html = HtmlOutputWriter.Encode(text);
			if (values.Count == 0)
				return html;

			const double width = 100, height = 20;
			var max = values.Max();
			var min = values.Min();
			// Spreads points evenly over the 100 px width: five values give a step of 25 and x
			// positions 0, 25, 50, 75 and 100. A single value sits at x 0.
			var step = values.Count > 1 ? width / (values.Count - 1) : 0;
			// Y is flipped because SVG y grows downward. With min 2 and max 6, the value 6 maps to
			// 0 (top), 2 maps to 20 and 4 maps to 10. Equal values draw a flat line at 10 and skip
			// the division. The invariant 0.# format keeps a point as the decimal separator.
			var points = values.Select((v, i) => (i * step).ToString("0.#", CultureInfo.InvariantCulture) + "," + (max == min ? height / 2 : height - (v - min) / (max - min) * height).ToString("0.#", CultureInfo.InvariantCulture));
			return html + "<svg class='sparkline' width='100' height='20'><polyline fill='none' stroke='steelblue' points='" + string.Join(" ", points) + "'/></svg>";
		}
	}

	/// <summary>A text with each highlight marked.</summary>
	public class HighlightedText : EnhancedDataCell
	{
		readonly string text;
		readonly string[] highlights;

		public HighlightedText(string text, params string[] highlights)
		{
			this.text = text ?? "";
			// Empty highlights are dropped: one would match at start with length 0, and the loop
			// below would never advance.
			this.highlights = (highlights ?? new string[0]).Where(t => !string.IsNullOrEmpty(t)).ToArray();
		}

		public override string ToHtml()
		{
			var html = new System.Text.StringBuilder();
			int start = 0;
			while (start < text.Length)
			{
				// Takes the earliest match of any highlight from start, ignoring case. On a tie
				// the stable OrderBy keeps the highlight listed first, so highlights ab and abc in
				// xabc mark only ab and leave c plain.
				var next = highlights.Select(h => new { h, index = text.IndexOf(h, start, StringComparison.OrdinalIgnoreCase) }).Where(t => t.index >= 0).OrderBy(t => t.index).FirstOrDefault();
				if (next == null)
					break;
				html.Append(HtmlOutputWriter.Encode(text.Substring(start, next.index - start)));
				// The marked part is cut from text, not taken from the highlight, so its original
				// casing shows.
				html.Append("<mark>" + HtmlOutputWriter.Encode(text.Substring(next.index, next.h.Length)) + "</mark>");
				// Searching resumes after the match, so marks never overlap.
				start = next.index + next.h.Length;
			}
			// Appends the rest after the last mark, or the whole text when nothing matched.
			html.Append(HtmlOutputWriter.Encode(text.Substring(start)));
			return html.ToString();
		}
	}
}
