/*
 * Holds a tree of nodes, each with a string name, a string value, a parent link and an ordered
 * child list, and converts that tree to and from tab-indented text. Parse and Load build a tree
 * under an unnamed root whose children are the top-level lines. ToString, Save and Clone go the
 * other way through WriteNode, which skips that root's own line. Every typed getter and setter
 * works on the same two strings, writing numbers and Unity structs in the invariant culture and
 * parsing them back, so a getter throws when the stored text does not fit its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;

// Plain text based tree data storage
// Rolled over from c++ lol
public class UJeli {

	// ===========================
	// Constructors
	// ===========================

	public UJeli() : this( string.Empty ) { } // null name constructor
	/// <summary>
	/// The name is taken as an object so that a Vector2, Vector3, Quaternion or Color name gets the
	/// space-separated form; the value starts empty.
	/// </summary>
	public UJeli( object name ) : this( name , string.Empty ) { } // null value constructor

	// Create a new node, making sure to support conversions from supported types to string
	public UJeli( object name , object value ) {
		// The list is created before the name and value setters run, so every node, the root
		// included, has a non-null child list.
		_children = new List<UJeli>();

		// Unity types are written in their space-separated form so the matching Vector2Name,
		// ColorName and similar getters can read them back; anything else goes through ToString
		// in the invariant culture that the getters parse with.
		if( name != null ) {
			// Vector2
			if( name is Vector2 )
				Vector2Name = (Vector2) name;
			// Vector3
			else if( name is Vector3 )
				Vector3Name = (Vector3) name;
			// Quaternion
			else if( name is Quaternion )
				QuaternionName = (Quaternion) name;
			// Color
			else if( name is Color )
				ColorName = (Color) name;
			// Everything else in the invariant culture, as the getters parse it
			else
				_name = Convert.ToString( name , System.Globalization.CultureInfo.InvariantCulture );
		} else
			_name = string.Empty;

		// Same dispatch as for the name. A Vector4, Ray or Matrix4x4 value matches none of these
		// cases and is stored through Convert.ToString, so only the four listed types get the
		// space-separated form here.
		if( value != null ) {
			// Vector2
			if( value is Vector2 )
				Vector2Value = (Vector2) value;
			// Vector3
			else if( value is Vector3 )
				Vector3Value = (Vector3) value;
			// Quaternion
			else if( value is Quaternion )
				QuaternionValue = (Quaternion) value;
			// Color
			else if( value is Color )
				ColorValue = (Color) value;
			// Everything else in the invariant culture, as the getters parse it
			else
				_value = Convert.ToString( value , System.Globalization.CultureInfo.InvariantCulture );
		} else
			_value = string.Empty;
	}

	// Caching
	static string[] newLines = new string[] {"\r\n" , "\r" , "\n" , "\n\r"};

	// ===========================
	// Name Conversions
	// ===========================

	public string	Name { get { return _name; } set { _name = value ?? string.Empty; } }
	/// <summary>
	/// Integer getters throw FormatException on an empty or non-numeric name and OverflowException
	/// when out of range. A name of 300 read through ByteName fails, while IntName returns 300. The
	/// same holds for every integer property below.
	/// </summary>
	public int		IntName { get { return int.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public short	ShortName { get { return short.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public long		LongName { get { return long.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public byte		ByteName { get { return byte.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public sbyte	SByteName { get { return sbyte.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	/// <summary>
	/// char.Parse accepts exactly one character, so a name of "ab" or an empty name throws.
	/// </summary>
	public char		CharName { get { return char.Parse( _name ); } set { _name = value.ToString(); } }
	public uint		UIntName { get { return uint.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public ushort	UShortName { get { return ushort.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public ulong	ULongName { get { return ulong.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	/// <summary>
	/// Written and read in the invariant culture, so the decimal separator stays a dot whatever the
	/// machine's locale; 1.5 is stored as "1.5".
	/// </summary>
	public float	FloatName { get { return float.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public double	DoubleName { get { return double.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	/// <summary>
	/// The setter writes True or False. The getter accepts those words in any letter case, ignoring
	/// surrounding whitespace, and throws on anything else such as 1 or yes.
	/// </summary>
	public bool		BoolName { get { return bool.Parse( _name ); } set { _name = value.ToString(); } }
	/// <summary>
	/// Stored in the invariant culture's general pattern, which keeps whole seconds only, so a time
	/// read back loses any fraction of a second.
	/// </summary>
	public DateTime TimeName { get { return DateTime.Parse( _name , System.Globalization.CultureInfo.InvariantCulture ); } set { _name = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public Vector2	Vector2Name { get {
			// Split() with no arguments cuts at each whitespace character and keeps empty pieces,
			// so the numbers need exactly one space between them. "1 2" gives (1, 2), a third
			// piece is ignored, "1  2" throws FormatException on the empty middle piece, and a
			// single piece throws IndexOutOfRangeException.
			var components = _name.Split();
			return new Vector2( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _name = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1}" , value.x , value.y ); }
	}
	/// <summary>
	/// Three space-separated numbers in x y z order; "0 1 0" reads back as (0, 1, 0).
	/// </summary>
	public Vector3 Vector3Name { get {
			var components = _name.Split();
			return new Vector3( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _name = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2}" , value.x , value.y , value.z ); }
	}
	/// <summary>
	/// Four numbers in x y z w order, the same text layout as QuaternionName, so a name written by
	/// either property can be read by the other.
	/// </summary>
	public Vector4 Vector4Name { get {
			var components = _name.Split();
			return new Vector4( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _name = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3}" , value.x , value.y , value.z , value.w ); }
	}
	/// <summary>
	/// The four numbers go straight to the Quaternion constructor, so nothing is normalised on the
	/// way in or out.
	/// </summary>
	public Quaternion QuaternionName { get {
			var components = _name.Split();
			return new Quaternion( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _name = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3}" , value.x , value.y , value.z , value.w ); }
	}
	/// <summary>
	/// Six numbers: origin x y z, then direction x y z. The Ray constructor normalises the
	/// direction, so "0 0 0 0 0 2" reads back with direction (0, 0, 1), and writing that ray again
	/// stores "0 0 0 0 0 1".
	/// </summary>
	public Ray RayName { get {
			var components = _name.Split();
			return new Ray( 
			    new Vector3(
                    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ) ,
                new Vector3(
                    float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 4 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 5 ] , System.Globalization.CultureInfo.InvariantCulture ) )
			);
		} set { _name = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3} {4} {5}" , value.origin.x , value.origin.y , value.origin.z , value.direction.x , value.direction.y , value.direction.z ); }
	}
	public Matrix4x4 MatrixName { get {
			var components = _name.Split();
			// Sixteen numbers in row order: m00 to m03, then m10 to m13, and so on. The identity
			// matrix is stored as "1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1".
			return new Matrix4x4() {
				m00 = float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m01 = float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m02 = float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m03 = float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m10 = float.Parse( components[ 4 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m11 = float.Parse( components[ 5 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m12 = float.Parse( components[ 6 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m13 = float.Parse( components[ 7 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m20 = float.Parse( components[ 8 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m21 = float.Parse( components[ 9 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m22 = float.Parse( components[ 10] , System.Globalization.CultureInfo.InvariantCulture ),
				m23 = float.Parse( components[ 11] , System.Globalization.CultureInfo.InvariantCulture ),
				m30 = float.Parse( components[ 12] , System.Globalization.CultureInfo.InvariantCulture ),
				m31 = float.Parse( components[ 13] , System.Globalization.CultureInfo.InvariantCulture ),
				m32 = float.Parse( components[ 14] , System.Globalization.CultureInfo.InvariantCulture ),
				m33 = float.Parse( components[ 15] , System.Globalization.CultureInfo.InvariantCulture )
			};
		} set { _name = string.Join( " " , new string[] {
				value.m00.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m01.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m02.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m03.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m10.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m11.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m12.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m13.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m20.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m21.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m22.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m23.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m30.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m31.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m32.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m33.ToString( System.Globalization.CultureInfo.InvariantCulture ),
			}); }
	}
	public Color ColorName { get {
			var components = _name.Split();
			// Three numbers are read as r g b, and the three-argument Color constructor sets alpha
			// to 1. The setter always writes four, so "1 0 0" reads as opaque red and is saved
			// back as "1 0 0 1".
			if( components.Length < 4 )
				return new Color( 
				    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
				    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
				    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture )
				);
			return new Color( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _name = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3}" , value.r , value.g , value.b , value.a ); }
	}

	// ===========================
	// Value Conversions
	// ===========================

	public string	Value { get { return _value; } set { _value = value ?? string.Empty; } }
	/// <summary>
	/// The value properties mirror the name properties above but work on _value, with the same text
	/// formats and the same exceptions. A freshly constructed node has an empty value, so IntValue
	/// on it throws FormatException.
	/// </summary>
	public int		IntValue { get { return int.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public short	ShortValue { get { return short.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public long		LongValue { get { return long.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public byte		ByteValue { get { return byte.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public sbyte	SByteValue { get { return sbyte.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public char		CharValue { get { return char.Parse( _value ); } set { _value = value.ToString(); } }
	public uint		UIntValue { get { return uint.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public ushort	UShortValue { get { return ushort.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public ulong	ULongValue { get { return ulong.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	/// <summary>
	/// The invariant culture treats a comma as a thousands separator, which float.Parse allows
	/// here, so a value of "2,5" reads as 25 rather than 2.5.
	/// </summary>
	public float	FloatValue { get { return float.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public double	DoubleValue { get { return double.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public bool		BoolValue { get { return bool.Parse( _value ); } set { _value = value.ToString(); } }
	public DateTime TimeValue { get { return DateTime.Parse( _value , System.Globalization.CultureInfo.InvariantCulture ); } set { _value = value.ToString( System.Globalization.CultureInfo.InvariantCulture ); } }
	public Vector2	Vector2Value {
		get {
			// Same two-number layout as Vector2Name; setting new Vector2(0.5f, -1) stores "0.5
			// -1".
			var components = _value.Split();
			return new Vector2( 
   			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
   			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		}
		set { _value = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1}" , value.x , value.y ); }
	}
	public Vector3 Vector3Value {
		get {
			// An empty value splits into one empty piece, so reading any vector or matrix from a
			// node without a value throws FormatException.
			var components = _value.Split();
			return new Vector3( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _value = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2}" , value.x , value.y , value.z ); }
	}
	/// <summary>
	/// Vector4Value and QuaternionValue share the x y z w layout.
	/// </summary>
	public Vector4 Vector4Value { get {
			var components = _value.Split();
			return new Vector4( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _value = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3}" , value.x , value.y , value.z , value.w ); }
	}
	public Quaternion QuaternionValue { get {
			var components = _value.Split();
			return new Quaternion( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
        } set { _value = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3}" , value.x , value.y , value.z , value.w ); }
	}
	/// <summary>
	/// Origin first, then direction. The direction read back is unit length even when the stored
	/// numbers are not.
	/// </summary>
	public Ray RayValue { get {
			var components = _value.Split();
			return new Ray( 
			    new Vector3(
                    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ) ,
                new Vector3(
                    float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 4 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                    float.Parse( components[ 5 ] , System.Globalization.CultureInfo.InvariantCulture ) )
			);
		} set { _value = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3} {4} {5}" , value.origin.x , value.origin.y , value.origin.z , value.direction.x , value.direction.y , value.direction.z ); }
	}
	public Matrix4x4 MatrixValue {
		get {
			// Uses the same sixteen-number row order as MatrixName. Fewer than sixteen pieces
			// throws IndexOutOfRangeException at the first missing index.
			var components = _value.Split();
			return new Matrix4x4() {
				m00 = float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m01 = float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m02 = float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m03 = float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m10 = float.Parse( components[ 4 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m11 = float.Parse( components[ 5 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m12 = float.Parse( components[ 6 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m13 = float.Parse( components[ 7 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m20 = float.Parse( components[ 8 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m21 = float.Parse( components[ 9 ] , System.Globalization.CultureInfo.InvariantCulture ),
				m22 = float.Parse( components[ 10] , System.Globalization.CultureInfo.InvariantCulture ),
				m23 = float.Parse( components[ 11] , System.Globalization.CultureInfo.InvariantCulture ),
				m30 = float.Parse( components[ 12] , System.Globalization.CultureInfo.InvariantCulture ),
				m31 = float.Parse( components[ 13] , System.Globalization.CultureInfo.InvariantCulture ),
				m32 = float.Parse( components[ 14] , System.Globalization.CultureInfo.InvariantCulture ),
				m33 = float.Parse( components[ 15] , System.Globalization.CultureInfo.InvariantCulture )
			};
		} set { _value = string.Join( " " , new string[] {
				value.m00.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m01.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m02.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m03.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m10.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m11.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m12.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m13.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m20.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m21.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m22.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m23.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m30.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m31.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m32.ToString( System.Globalization.CultureInfo.InvariantCulture ),
				value.m33.ToString( System.Globalization.CultureInfo.InvariantCulture ),
			}); }
	}
	public Color ColorValue {
		get {
			var components = _value.Split();
			// With four or more pieces the fourth is alpha and any further pieces are ignored;
			// with fewer than three pieces this branch throws.
			if( components.Length < 4 )
				return new Color( 
				    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
				    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
				    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture )
				);
			return new Color( 
			    float.Parse( components[ 0 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 1 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
			    float.Parse( components[ 2 ] , System.Globalization.CultureInfo.InvariantCulture ) ,
                float.Parse( components[ 3 ] , System.Globalization.CultureInfo.InvariantCulture )
			);
		} set { _value = string.Format( System.Globalization.CultureInfo.InvariantCulture , "{0} {1} {2} {3}" , value.r , value.g , value.b , value.a ); }
	}

	// ===========================
	// Property Importers
	// ===========================

	public UJeli[] Children { get { return GetChildren(); } }
	/// <summary>
	/// Names are listed in child order, duplicates included. The array is a snapshot, so editing it
	/// leaves the tree unchanged.
	/// </summary>
	public string[] ChildNames { get { return _children.Select( child => child.Name ).ToArray(); } }
	public string[] ChildValues { get { return _children.Select( child => child.Value ).ToArray(); } }
	/// <summary>
	/// Null for a node never passed to AddChild, such as the root returned by Parse or Clone.
	/// </summary>
	public UJeli Parent { get { return _parent; } }

	// ===========================
	// Static
	// ===========================

	// Parse function, supporting convention names
	public static UJeli Parse( string text ) {
		// An unnamed root that collects the top-level lines; output then moves through the tree to
		// whichever node the current line fills in.
		UJeli output = new UJeli();
		// Starting at -1 makes the first line, even with no tabs, count as one level below the
		// root.
		int lasttab = -1;
		// The tab counts of output's ancestors, the root's -1 first: a line several tabs deeper
		// than the one before it is still only one level down.
		var parenttabs = new Stack<int>();

		// Each of the listed line-break kinds splits the text. RemoveEmptyEntries drops blank
		// lines, so they never affect nesting.
		foreach( var line in text.Split( newLines, System.StringSplitOptions.RemoveEmptyEntries ) ) {
			// Skip comments
			if( line.TrimStart().StartsWith( "//" ) )
				continue;

			// Count tabs
			var ntabs = CountTabs( line );

			// if ntabs > lastab, parse children
			if( ntabs > lasttab ) {
				// Saving the parent's tab count lets a later, shallower line climb back one level
				// per pop.
				parenttabs.Push( lasttab );
				output = output.AddChild();
			}
			// if ntabs < lastab, go up once
			else if( ntabs < lasttab ) {
				// Climb one parent per node that sits deeper than the line. The new node is then
				// added as a sibling of the node reached, or as its child where the line sits more
				// tabs in than that node.
				var lastnode = output;
				// Example with the lines a (0 tabs), b (2 tabs) and c (1 tab): at c the loop
				// climbs from b to a and pops 0. It stops because 1 is not below 0, and the branch
				// below then adds c as a child of a because 1 > 0.
				while( ntabs < lasttab ) {
					lastnode = lastnode.Parent;
					lasttab = parenttabs.Pop();
				}

				// Here lasttab < ntabs means the line is deeper than the node reached but
				// shallower than the node left behind, so it nests under the node reached. If the
				// climb reaches the root, the line sits shallower than the first top-level line,
				// as with one tab before a and none before b. Parsing then stops and returns the
				// tree built so far, without that line or any later line.
				if( lastnode.Parent != null && lasttab < ntabs ) {
					parenttabs.Push( lasttab );
					output = lastnode.AddChild();
				}
				else if( lastnode.Parent != null )
					output = lastnode.Parent.AddChild();
				// Special case to return the root node
				else
					return lastnode;
			}
			// could be error due to a class can have only one root
			else if( output.Parent != null )
				output = output.Parent.AddChild();
			// special case to return the first node
			else if( output._name != string.Empty )
				return output;

			// Recorded only after the branches above, which still need the previous line's count
			// to choose between child, sibling and climbing up.
			lasttab = ntabs;

			// Create components
			string ntext = line.Substring(lasttab);
			// Only the first = splits the line: "key = a=b" gives the name key and the value a=b,
			// both trimmed. A line without = keeps its text after the tabs, untrimmed, as the name
			// and leaves the value empty.
			int eindex = ntext.IndexOf( "=" );

			if( eindex != -1 ) {
				output._name = ntext.Substring( 0 , eindex ).Trim();
				output._value = ntext.Substring( eindex + 1).Trim();
			} else
				output._name = ntext;
		}

		// The loop ends on whichever node the last line filled, so climbing the Parent links
		// returns the root. Empty text, or text made only of comments, gives the root with no
		// children.
		while( output.Parent != null )
			output = output.Parent;
		return output;
	}

	// Read from file to tree
	public static UJeli Load( string fileName ) {
		// Returns null when the file is missing, unlike an empty file, which parses to a childless
		// root.
		if(File.Exists( fileName )) {
			StreamReader reader = new StreamReader( fileName );
			string content = reader.ReadToEnd();
			reader.Close();
			return Parse( content );
		}

		return null;
	}

	/// <summary>
	/// Writes one line per node: the depth in tabs, the name, and " = value" only when the value is
	/// non-empty, then recurses into the children one tab deeper. The root is passed -1, so its own
	/// line is skipped and its children start at zero tabs, the layout Parse expects. A root whose
	/// child a = 1 has a child b gives "a = 1\n\tb\n".
	/// </summary>
	static string WriteNode( UJeli node , int tabs ) {
		string output = string.Empty;
		for( int i = 0 ; i < tabs ; ++i )
			output += "\t";

		// Don't write self on -1 tabs, used during starting condition
		if( tabs != -1 ) {
			output += node._name;
			// An empty value writes no =, and Parse reads such a line back as a name with an empty
			// value.
			if( node._value != string.Empty )
				output += " = " + node._value;
			output += '\n';
		}

		// Add children
		foreach( var child in node.GetChildren() )
			output += WriteNode( child , tabs + 1 );

		return output;
	}

	/// <summary>
	/// Counts leading tab characters only. Spaces give no depth, so a line indented with spaces is
	/// read as having zero tabs.
	/// </summary>
	static int CountTabs( string text ) {
		int index = 0;
		while( index < text.Length && text[ index ] == '\t' )
			++index;
		return index;
	}

	// ===========================
	// Public interface
	// ===========================

	// Indexer short hand
	public UJeli this[ string name ] {
		// Returns null when no child has that name, so a chain such as node["a"]["b"] throws
		// NullReferenceException if a is missing.
		get { return GetChild( name ); }
	}

	// Indexer with index
	public UJeli this[ string name , int index ] {
		get { return GetChild( name , index ); }
	}

	// Indexer with integer
	public UJeli this[ int index ] {
		get { return GetChild( index ); }
	}

	// Clone a Jeli
	public UJeli Clone() {
		// ToString leaves out this node's own line, so parsing it rebuilds only the descendants
		// under a fresh unnamed root, and the name and value are copied on afterwards. The clone
		// has no parent and shares no nodes with this tree.
		var clone = Parse( ToString() );
		clone._name = _name;
		clone._value = _value;
		return clone;
	}

	// Wrapper to make enums from names a one liner
	public T GetEnumName<T>() {
		return GetEnumName<T>( false );
	}
	public T GetEnumName<T>( bool ignoreCase ) {
		// Enum.Parse accepts a member name or its number as text and throws ArgumentException when
		// neither matches, or when T is not an enum type.
		return (T)Enum.Parse( typeof( T ) , _name , ignoreCase );
	}

	// Wrapper to make enums from values a one liner
	public T GetEnumValue<T>() {
		return GetEnumValue<T>( false );
	}
	public T GetEnumValue<T>( bool ignoreCase ) {
		return (T)Enum.Parse( typeof( T ) , _value , ignoreCase );
	}

	// Get all child names from a node. Supports inline conversion of type T
	public T[] GetChildNames<T>( Func<string , T> convert ) {
		// GetChildNames(int.Parse) on children named 1 and 2 gives [1, 2]; a conversion that
		// throws ends the whole call.
		return _children	// Select all children
			.Select( 
			    child => convert( child.Name ) 	// Lambda which gets the name, and converts it into whatever <T> is
			).ToArray();	// Seal it in an array
	}

	// Get all child values from a node. Supports inline conversion of type T
	public T[] GetChildValues<T>( Func<string , T> convert ) {
		return _children	// Select all children
			.Select( 
			    child => convert( child.Value )		 // Lambda which gets the value, and converts it into whatever <T> is
			).ToArray();	// Seal it in an array
	}

	// Get all the child names and values into a dictionary
	public Dictionary<string , string> GetChildDictionary() {
		return GetChildDictionary(
			x => x ,
			x => x
		);
	}

	/// <summary>
	/// Names stay as strings and values go through convertValue;
	/// GetChildDictionaryStringNames(float.Parse) on a child w = 0.5 gives {w: 0.5}.
	/// </summary>
	public Dictionary<string , T> GetChildDictionaryStringNames<T>( Func<string , T> convertValue ) {
		return GetChildDictionary(
			x => x ,
			convertValue
		);
	}

	/// <summary>
	/// Names go through convertName and values stay as strings.
	/// </summary>
	public Dictionary<T , string> GetChildDictionaryStringValues<T>( Func<string , T> convertName ) {
		return GetChildDictionary(
			convertName ,
			x => x
		);
	}

	// Get all the child names and values into a dictionary. Uses inlined conversion
	public Dictionary<T1,T2> GetChildDictionary<T1 , T2>( Func<string , T1> convertName , Func<string , T2> convertValue ) {
		Dictionary<T1 , T2> output = new Dictionary<T1,T2>();
		foreach( var child in _children )
			output[convertName( child.Name )] = convertValue( child.Value );
		return output;
	}

	// Generate children from an enumerable list of items. Simple form, calls toString to get your names
	public void GenerateChildren<T>( IEnumerable<T> nameObjects ) {
		GenerateChildren(
			nameObjects ,
			null
		);
	}

	// Generate children from an enumerable list of items. Uses inlined conversion
	public void GenerateChildren<T>( IEnumerable<T> nameObjects , Func<T , string> convert ) {
		if( convert == null )
			convert = o => o.ToString();

 		// Each item becomes a new child with an empty value, appended after the existing children
 		// in enumeration order.
 		foreach( var o in nameObjects )
			AddChild( convert( o ) );
	}

	// Generate children from a dictionary list of items. Simple form, calls toString to get your names and values
	public void GenerateChildren<T1 , T2>( IDictionary<T1 , T2> childDict ) {
		GenerateChildren(
			childDict ,
			null ,
			null
		);
	}
	public void GenerateChildrenSimpleNames<T1 , T2>( IDictionary<T1 , T2> childDict , Func<T2 , string> convertValue ) {
		GenerateChildren(
			childDict ,
			null ,
			convertValue
		);
	}

	public void GenerateChildrenSimpleValues<T1 , T2>( IDictionary<T1 , T2> childDict , Func<T1 , string> convertName ) {
		GenerateChildren( childDict , convertName , null );
	}

	public void GenerateChildren<T1,T2>( IDictionary<T1 , T2> childDict , Func<T1 , string> convertName , Func<T2 , string> convertValue ) {
		if( convertName == null )
			convertName = o => o.ToString();
		if( convertValue == null )
			convertValue = o => o.ToString();

		// Children are appended in the dictionary's enumeration order. Existing children are kept,
		// so calling this twice with the same dictionary gives each name twice.
		foreach( var kvp in childDict )
			AddChild( convertName( kvp.Key ) , convertValue( kvp.Value ) );
	}

	// ===========================
	// Children modification
	// ===========================

	// Add a child node
	public UJeli AddChild() {
		return AddChild( new UJeli() );
	}
	public UJeli AddChild( string name ) {
		return AddChild( new UJeli( name ) );
	}
	/// <summary>
	/// The value goes through the constructor's type checks, so a Color or Vector3 value is stored
	/// as space-separated numbers.
	/// </summary>
	public UJeli AddChild( string name , object value ) {
		return AddChild( new UJeli( name , value ) );
	}
	/// <summary>
	/// Appends the child and sets its parent link. The child is not taken out of any list it was
	/// already in, so adding one node to a second parent leaves it listed under both, with Parent
	/// pointing at the latest.
	/// </summary>
	public UJeli AddChild( UJeli child ) {
		_children.Add( child );
		child._parent = this;
		return child;
	}

	public bool HasChild( string name ) {
		return GetChild( name ) != null;
	}

	// Get a child node
	public UJeli GetChild( string name , int index ) {
		// tracker counts only name matches: with children a, b, a, GetChild("a", 1) returns the
		// third child. Names compare ordinally and case-sensitively.
		int tracker = 0;
		foreach( var v in _children )
			if( v._name.Equals( name ) )
				if( tracker++ == index )
					return v;
		return null;
	}

	public UJeli GetChild( string name ) {
		return GetChild( name , 0 );
	}

	public UJeli GetChild( int index ) {
		// An index past the end gives null rather than throwing.
		if( index < _children.Count )
			return _children[ index ];
		return null;
	}

	// Get a node's children
	public UJeli[] GetChildren() {
		// Returns a copy, so changing the array does not change this node's children.
		return _children.ToArray();
	}

	// Get child nodes with a specific name
	public UJeli[] GetChildren( string name ) {
		List<UJeli> output = new List<UJeli>();
		foreach( var child in _children )
			if( child._name == name )
				output.Add( child );
		return output.ToArray();
	}

	public int CountChildren() {
		return _children.Count;
	}

	public int CountChildren( string name ) {
		return GetChildren( name ).Length;
	}

	// Remove a child node
	public void RemoveChild( string name , int index ) {
		// A missing name yields null, which List.Remove ignores, so removing an absent child does
		// nothing.
		RemoveChild( GetChild( name , index ) );
	}

	public void RemoveChild( string name ) {
		RemoveChild( GetChild( name ) );
	}

	public void RemoveChild( int index ) {
		RemoveChild( GetChild( index ) );
	}

	public void RemoveChild( UJeli child ) {
		// Only the list entry is dropped; the removed node keeps its Parent link.
		_children.Remove( child );
	}

	// Remove all children with a specific name
	public void RemoveChildren( string name ) {
		// Iterates a copied array, so removing from _children inside the loop does not disturb the
		// enumeration.
		foreach( var child in ( GetChildren( name ) ) )
			RemoveChild( child );
	}

	// Clear all children of this node
	public void ClearChildren() {
		// Cleared children keep their Parent links.
		_children.Clear();
	}

	// ===========================
	// Other Routines
	// ===========================

	// Save to file
	public void Save( string fileName ) {
 		// Creates the parent folder first so that writing into a new subdirectory succeeds; an
 		// existing file is overwritten.
 		var directoryPath = Directory.GetParent( fileName ).FullName;
 		if( !Directory.Exists(directoryPath) )
 			Directory.CreateDirectory(directoryPath);
		File.WriteAllText( fileName , ToString() );
	}

	// Tree to string
	public override string ToString() {
		// Passing -1 hides this node's own line, so only its descendants are written. This is why
		// Clone copies the name and value separately.
		return WriteNode( this , -1 );
	}

	// ================================
	// Instance Members
	// ================================

	string _name;				// Node name
	string _value;				// Node value
	/// <summary>
	/// Set only by AddChild.
	/// </summary>
	UJeli _parent;				// Parent node
	List<UJeli> _children;		// List of chldren
}
