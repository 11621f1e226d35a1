using System.Collections.Generic;
using System.Text;

namespace Engine.Utils
{
	/// <summary>
	/// A named block of ordered attributes and child blocks, and the text form that model files
	/// are written in: one item a line, tabs for depth.
	/// </summary>
	public sealed class TextBlock
	{
		string name;
		List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
		List<TextBlock> children = new List<TextBlock>();

		TextBlock( string name )
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public IList<TextBlock> Children
		{
			get { return children.AsReadOnly(); }
		}

		/// <summary>
		/// Gets the first child of that name, or null.
		/// </summary>
		public TextBlock FindChild( string name )
		{
			foreach ( TextBlock child in children )
			{
				if ( child.name == name )
					return child;
			}
			return null;
		}

		public TextBlock AddChild( string name )
		{
			TextBlock child = new TextBlock( name );
			children.Add( child );
			return child;
		}

		int GetAttributeIndex( string name )
		{
			for ( int n = 0; n < attributes.Count; n++ )
			{
				if ( attributes[ n ].Key == name )
					return n;
			}
			return -1;
		}

		/// <summary>
		/// Gets the value of the attribute, or "" when it is absent.
		/// </summary>
		public string GetAttribute( string name )
		{
			int index = GetAttributeIndex( name );
			return index == -1 ? "" : attributes[ index ].Value;
		}

		public bool IsAttributeExist( string name )
		{
			return GetAttributeIndex( name ) != -1;
		}

		public void SetAttribute( string name, string value )
		{
			int index = GetAttributeIndex( name );
			KeyValuePair<string, string> attribute = new KeyValuePair<string, string>( name, value );
			if ( index == -1 )
				attributes.Add( attribute );
			else
				attributes[ index ] = attribute;
		}

		void Dump( StringBuilder builder, int depth )
		{
			string tabs = new string( '\t', depth );
			foreach ( KeyValuePair<string, string> attribute in attributes )
				builder.Append( tabs ).Append( attribute.Key ).Append( " = " ).Append( attribute.Value ).Append( '\n' );
			foreach ( TextBlock child in children )
			{
				builder.Append( tabs ).Append( child.name ).Append( '\n' );
				builder.Append( tabs ).Append( "{\n" );
				child.Dump( builder, depth + 1 );
				builder.Append( tabs ).Append( "}\n" );
			}
		}

		/// <summary>
		/// Writes the attributes and children of this block in the text form.
		/// </summary>
		public string DumpToString()
		{
			StringBuilder builder = new StringBuilder();
			Dump( builder, 0 );
			return builder.ToString();
		}

		/// <summary>
		/// Reads the text form into a nameless root block. Returns null, and an error that names
		/// the line, when the text is malformed.
		/// </summary>
		public static TextBlock Parse( string text, out string error )
		{
			Stack<TextBlock> blocks = new Stack<TextBlock>();
			blocks.Push( new TextBlock( "" ) );
			//a child's name waits on its line for the "{" on the next
			string childName = null;

			string[] lines = text.Split( '\n' );
			for ( int n = 0; n < lines.Length; n++ )
			{
				string line = lines[ n ].Trim();
				if ( line == "" )
					continue;
				int index = line.IndexOf( '=' );

				if ( childName != null )
				{
					if ( line != "{" )
					{
						error = string.Format( "Line {0}: \"{{\" expected.", n + 1 );
						return null;
					}
					blocks.Push( blocks.Peek().AddChild( childName ) );
					childName = null;
				}
				else if ( line == "}" )
				{
					if ( blocks.Count == 1 )
					{
						error = string.Format( "Line {0}: \"}}\" without a block.", n + 1 );
						return null;
					}
					blocks.Pop();
				}
				else if ( index != -1 )
					blocks.Peek().SetAttribute( line.Substring( 0, index ).Trim(), line.Substring( index + 1 ).Trim() );
				else if ( line == "{" )
				{
					error = string.Format( "Line {0}: \"{{\" without a name.", n + 1 );
					return null;
				}
				else
					childName = line;
			}

			if ( childName != null || blocks.Count != 1 )
			{
				error = string.Format( "Line {0}: unexpected end of text.", lines.Length );
				return null;
			}
			error = null;
			return blocks.Pop();
		}
	}
}
