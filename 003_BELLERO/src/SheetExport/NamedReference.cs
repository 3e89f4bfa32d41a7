/*
 * Keeps a defined name's Name, Address, RefersTo and RefersToLocal as strings and rewrites them
 * when a sheet is renamed or a range is shifted. RenameSheet swaps the old sheet name for the new
 * one with regexes assembled from resource strings around the escaped old name.
 * TryCaptureReference lets Excel compute a shifted reference through a temporary defined name. The
 * static helpers compare names by the text after the last occurrence of resource string 18551,
 * filter a colon-separated list down to unknown names, and join references into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NetOffice.ExcelApi;
using BELLERO.Client;

namespace SheetExport
{
	internal class NamedReference
	{
		public string Name;
		public string Address;
		public string RefersTo;
		public string RefersToLocal;
		public NamedReference(string Name, string Address, string RefersTo, string RefersToLocal)
		{
			this.Name = Name;
			this.Address = Address;
			this.RefersTo = RefersTo;
			this.RefersToLocal = RefersToLocal;
		}
		/// <summary>
		/// Strings are immutable, so copying the four references gives an independent copy.
		/// </summary>
		public NamedReference(NamedReference other)
		{
			this.Name = other.Name;
			this.Address = other.Address;
			this.RefersTo = other.RefersTo;
			this.RefersToLocal = other.RefersToLocal;
		}
		/// <summary>
		/// Regex.Escape makes every character of oldName literal in the pattern. Replace rewrites
		/// every match in a field, not just the first.
		/// </summary>
		public void RenameSheet(string oldName, string newName)
		{
			Regex regex = new Regex(StringResources.GetResourceString(56522) + Regex.Escape(oldName) + StringResources.GetResourceString(56529));
			Regex regex2 = new Regex(StringResources.GetResourceString(19028) + Regex.Escape(oldName) + StringResources.GetResourceString(56536));
			if (regex.IsMatch(this.Name) || regex2.IsMatch(this.Name))
			{
				// regex is tested first, so when both patterns match only regex's replacement is
				// applied.
				this.Name = (regex.IsMatch(this.Name) ? regex : regex2).Replace(this.Name, StringResources.GetResourceString(45376) + newName + StringResources.GetResourceString(56541));
			}
			if (regex.IsMatch(this.Address) || regex2.IsMatch(this.Address))
			{
				this.Address = (regex.IsMatch(this.Address) ? regex : regex2).Replace(this.Address, StringResources.GetResourceString(45376) + newName + StringResources.GetResourceString(56541));
			}
			// A second pattern pair covers the formula strings. The two replacement prefixes
			// differ (resource 45376 for regex, 56648 for regex2), so which pattern matched
			// decides the text placed before newName.
			regex = new Regex(StringResources.GetResourceString(56546) + Regex.Escape(oldName) + StringResources.GetResourceString(56551));
			regex2 = new Regex(StringResources.GetResourceString(56558) + Regex.Escape(oldName) + StringResources.GetResourceString(56643));
			if (regex.IsMatch(this.RefersTo))
			{
				this.RefersTo = regex.Replace(this.RefersTo, StringResources.GetResourceString(45376) + newName + StringResources.GetResourceString(56541));
			}
			else if (regex2.IsMatch(this.RefersTo))
			{
				this.RefersTo = regex2.Replace(this.RefersTo, StringResources.GetResourceString(56648) + newName + StringResources.GetResourceString(56541));
			}
			if (regex.IsMatch(this.RefersToLocal))
			{
				this.RefersToLocal = regex.Replace(this.RefersToLocal, StringResources.GetResourceString(45376) + newName + StringResources.GetResourceString(56541));
				// Returning here skips regex2 once regex has matched, the same either-or choice
				// made for RefersTo above.
				return;
			}
			if (regex2.IsMatch(this.RefersToLocal))
			{
				this.RefersToLocal = regex2.Replace(this.RefersToLocal, StringResources.GetResourceString(56648) + newName + StringResources.GetResourceString(56541));
			}
		}
		/// <summary>
		/// Renames in list order. A null list throws, because foreach dereferences it.
		/// </summary>
		public static void RenameSheet(List<NamedReference> references, string oldName, string newName)
		{
			foreach (NamedReference reference in references)
			{
				reference.RenameSheet(oldName, newName);
			}
		}
		public static bool ContainsName(List<NamedReference> references, string address)
		{
			NamedReference.NameMatcher matcher = new NamedReference.NameMatcher();
			// When the marker occurs twice, only the text after the second one is kept. Without
			// it, the whole address is compared.
			matcher.Name = (address.Contains(StringResources.GetResourceString(18551)) ? address.Substring(address.LastIndexOf(StringResources.GetResourceString(18551)) + 1) : address);
			// Any stops at the first matching reference, and an empty list gives false.
			return references.Any(new Func<NamedReference, bool>(matcher.Matches));
		}
		/// <summary>
		/// On success, both formula fields hold Excel's own text for the range moved by rowOffset
		/// rows and columnOffset columns. For example, 2 and 0 move it two rows down. On any
		/// exception it logs and returns false.
		/// </summary>
		public bool TryCaptureReference(NetOffice.ExcelApi.Worksheet sheet, int rowOffset, int columnOffset)
		{
			bool result;
			try
			{
				// LastIndexOf returns -1 when the marker is absent, so the +1 yields Substring(0)
				// and the whole RefersToLocal is used as the address.
				Range range = sheet.Range(this.RefersToLocal.Substring(this.RefersToLocal.LastIndexOf(StringResources.GetResourceString(18551)) + 1));
				Range range2 = range.Offset(rowOffset, columnOffset);
				Names names = sheet.Names;
				// A fresh GUID in the name keeps the temporary name from colliding with any name
				// already on the sheet.
				NetOffice.ExcelApi.Name name = names.Add(StringResources.GetResourceString(29304) + Guid.NewGuid().ToString().Replace(StringResources.GetResourceString(56655), string.Empty), range2);
				this.RefersTo = name.RefersTo.ToString();
				this.RefersToLocal = name.RefersToLocal.ToString();
				if (range2 != null)
				{
					range2.Dispose();
				}
				if (range != null)
				{
					range.Dispose();
				}
				if (name != null)
				{
					// The temporary name is deleted only after its RefersTo and RefersToLocal have
					// been read, so it does not remain in the workbook.
					name.Delete();
					name.Dispose();
				}
				if (names != null)
				{
					names.Dispose();
				}
				result = true;
			}
			catch (Exception ex)
			{
				// Logs all four fields with the exception. The false result lets callers skip this
				// reference and go on.
				Logger.Error(StringResources.GetResourceString(56658) + this.Name + StringResources.GetResourceString(56719) + this.Address + StringResources.GetResourceString(56738) + this.RefersTo + StringResources.GetResourceString(56719) + this.RefersToLocal + StringResources.GetResourceString(19033), ex);
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Splits on ':' and keeps each piece that matches no reference address. For "A:B" with one
		/// reference whose address is A, the result is ["B"]. A null input gives an empty list, and
		/// duplicate pieces are kept.
		/// </summary>
		public static List<string> ExceptKnownNames(string names, List<NamedReference> references)
		{
			List<string> list = new List<string>();
			if (names != null)
			{
				foreach (string text in names.Split(new char[]
				{
					':'
				}))
				{
					if (!NamedReference.ContainsName(references, text))
					{
						list.Add(text);
					}
				}
			}
			return list;
		}
		/// <summary>
		/// Appends resource 9279 after the name when Name equals Address, otherwise Name, resource
		/// 30794, Address and resource 56771. An empty list gives "".
		/// </summary>
		public static string JoinReferences(List<NamedReference> references)
		{
			string text = "";
			foreach (NamedReference reference in references)
			{
				if (reference.Name.Equals(reference.Address))
				{
					text = text + reference.Name + StringResources.GetResourceString(9279);
				}
				else
				{
					text = string.Concat(new string[]
					{
						text,
						reference.Name,
						StringResources.GetResourceString(30794),
						reference.Address,
						StringResources.GetResourceString(56771)
					});
				}
			}
			return text;
		}
		/// <summary>
		/// Holds the target name so ContainsName can pass Matches to Any as a predicate.
		/// </summary>
		private sealed class NameMatcher
		{
			public string Name;
			internal bool Matches(NamedReference reference)
			{
				// string.Equals is ordinal here, so the comparison is case-sensitive.
				if (!reference.Address.Contains(StringResources.GetResourceString(18551)))
				{
					return reference.Address.Equals(this.Name);
				}
				return reference.Address.Substring(reference.Address.LastIndexOf(StringResources.GetResourceString(18551)) + 1).Equals(this.Name);
			}
		}
	}
}
