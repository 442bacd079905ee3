/*
 * Describes one import column as a name, a type and a mandatory flag, all fixed at construction
 * and exposed read-only.
 */
using System;

namespace ImporterClassLibrary
{
	public class ColumnDef
	{
		private string name;

		public string Name
		{
			get { return name; }
		}

		private bool mandatory;

		public bool Mandatory
		{
			get { return mandatory; }
		}

		/// <summary>
		/// A member's name, such as Integer, is written after the column name in generated schema
		/// lines.
		/// </summary>
		public enum Types 
		{ 
			Text = 0,
			Integer,
			Double 
		};

		private Types type;

		public Types Type
		{
			get { return type; }
		}


		/// <summary>
		/// Mandatory stays false here.
		/// </summary>
		public ColumnDef( string name, Types type )
		{
			this.name = name;
			this.type = type;
		}

		public ColumnDef( string name, bool mandatory, Types type )
		{
			this.name = name;
			this.mandatory = mandatory;
			this.type = type;
		}

	}
}
