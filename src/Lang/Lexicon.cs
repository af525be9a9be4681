/*
 * A static lookup of localized display names. Build loads concepts, each with its fields, and
 * sections from LexiconDataAccess into dictionaries keyed by code, and every Get method reads from
 * those dictionaries. Build must run before any Get call, and an unknown code throws
 * KeyNotFoundException from the dictionary indexer.
 */
using System.Collections.Generic;
using Pelviria.Data;

using Xamarin.Forms;

namespace Pelviria.Lang
{
	public static class Lexicon
	{
		private static Dictionary<string,LexiconConcept> _Concepts;
		private static Dictionary<string,LexiconSection> _Sections;
		
		/// <summary>
		/// Calling Build again replaces both dictionaries. Within one load, a duplicate code keeps
		/// the last entry read.
		/// </summary>
		public static void Build()
		{
			// Add Concepts
			_Concepts = new Dictionary<string,LexiconConcept>();
			LexiconDataAccess.GetConcepts().ForEach( AddConcept );
			
			// Add Sections
			_Sections = new Dictionary<string,LexiconSection>();
			LexiconDataAccess.GetSections().ForEach( delegate ( LexiconSection section ) {
				_Sections[section.sectioncode] = section;
			});
		}
		
		/// <summary>
		/// The concept is stored before its fields are loaded, because the delegate reaches the
		/// field dictionary through _Concepts by conceptcode. Fields are fetched by cfconceptid and
		/// keyed by fieldcode.
		/// </summary>
		private static void AddConcept( LexiconConcept concept )
		{
			_Concepts[concept.conceptcode] = concept;
			
			concept.fields = new Dictionary<string,LexiconField>();
			LexiconDataAccess.GetFields( concept.cfconceptid ).ForEach( delegate ( LexiconField field ) { 
				Lexicon._Concepts[concept.conceptcode].fields[field.fieldcode] = field; 
			});
		}
		
		
		public static string GetConcept( string conceptCode ) {
			return Lexicon.GetConcept( conceptCode, true, false );
		}
		
		
		public static string GetConcept( string conceptCode, bool singular ) {
			return Lexicon.GetConcept( conceptCode, singular, false );
		}
		
		
		/// <summary>
		/// Picks one of four names. abbrev chooses the abbreviated pair, and singular chooses
		/// singular over plural; for example, (code, false, true) returns the abbreviated plural.
		/// </summary>
		public static string GetConcept( string conceptCode, bool singular, bool abbrev ) {
			if( abbrev )
			{
				if( !singular) {
					return Lexicon._Concepts[conceptCode].conceptnameabbvplural;
				}
				else {
					return Lexicon._Concepts[conceptCode].conceptnameabbv;
				}
			}
			else
			{
				if( !singular) {
					return Lexicon._Concepts[conceptCode].conceptnameplural;
				}
				else {
					return Lexicon._Concepts[conceptCode].conceptname;
				}
			}
		}
		
		
		public static string GetField( string conceptCode, string fieldCode ) {
			return Lexicon.GetField( conceptCode, fieldCode, false );
		}
		
		
		/// <summary>
		/// field_optional true returns the abbreviated field name, false the full name.
		/// </summary>
		public static string GetField( string conceptCode, string fieldCode, bool field_optional ) {
			
			if( !field_optional) {
				return Lexicon._Concepts[conceptCode].fields[fieldCode].fieldname;
			}
			else {
				return Lexicon._Concepts[conceptCode].fields[fieldCode].fieldnameabbv;
			}
			
		} // Field
		
		
		public static string GetSection( string sectionCode ) {
			return Lexicon._Sections[sectionCode].sectionname;
		}
		
		
	} // Class
} // Namespace
