/*
 * Base config description holding a numeric Id and a Name. ToString wraps the AppendFields output
 * in braces so that subclasses can add their own fields.
 */
using System.Text;

namespace BelriNex.Model.Config
{
	public class Description
	{
		public int Id;
		public string Name;

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("{");
			AppendFields(sb);
			sb.Append("}");
			return sb.ToString();
		}

		protected virtual void AppendFields(StringBuilder sb)
		{
			sb.Append("Id: ").Append(Id).Append(", Name: ").Append(Name);
		}
	}
}
