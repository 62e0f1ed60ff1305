/*
 * Adds extension helpers that copy, merge and convert dictionaries and untyped collections, and
 * build URL query strings from NameValueCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;

namespace SyleRex.TG.Tools {

	/// <summary>
	/// Класс расширений для коллекций и др. базовых типов.
	/// </summary>
	public static class CollectionUtils {
		/// <summary>
		/// Items go through dict.Add, so a key already present throws and the items added before it
		/// stay.
		/// </summary>
		public static void AddRange<T, R>( this IDictionary<T, R> dict, IDictionary<T, R> range ) {
			if ( range == null ) {
				throw new ArgumentNullException();
			}

			foreach (KeyValuePair<T, R> item in range) {
				dict.Add( item );
			}
		}

		/// <summary>
		/// A missing key returns null, because TryGetValue sets the out value to default, which is
		/// null under the class constraint.
		/// </summary>
		public static U Get<T, U>( this IDictionary<T, U> dict, T key ) where U : class {
			U o;
			dict.TryGetValue( key, out o );

			return o;
		}

		/// <summary>
		/// Every element is cast directly; one element of another type throws InvalidCastException.
		/// </summary>
		public static IList<TValue> Cast<TValue>( this ICollection other ) {
			var list = new List<TValue>( other.Count );

			foreach (var o in other) {
				list.Add( (TValue) o );
			}

			return list;
		}

		/// <summary>
		/// Copies one level deep: values are assigned, so reference-type values are shared with the
		/// source.
		/// </summary>
		public static IDictionary<TKey, TValue> Clone<TKey, TValue>( this IDictionary<TKey, TValue> other ) {
			var dict = new Dictionary<TKey, TValue>();
			foreach ( var key in other.Keys ) {
				dict[key] = other[key];
			}

			return dict;
		}

		public static NameValueCollection ToCollection( this IDictionary<string, string> other ) {
			var collection = new NameValueCollection();
			foreach ( var pair in other ) {
				collection.Add( pair.Key.ToString(), pair.Value.ToString() );
			}

			return collection;
		}

		/// <summary>
		/// Either argument may be null and counts as empty; a key present in both throws
		/// ArgumentException from Dictionary.Add.
		/// </summary>
		public static Dictionary<string, string> Merge( this Dictionary<string, string> first, Dictionary<string, string> second ) {
			var result = new Dictionary<string, string>();
			if ( first != null ) {
				foreach ( var pair in first ) {
					result.Add( pair.Key, pair.Value );
				}
			}

			if ( second != null ) {
				foreach ( var pair in second ) {
					result.Add( pair.Key, pair.Value );
				}
			}

			return result;
		}

		/// <summary>
		/// Every value of a repeated name becomes its own pair: type=a&amp;type=b.
		/// </summary>
		public static string ToQueryString( this NameValueCollection parameters ) {
			// Keys and values are escaped with Uri.EscapeDataString, so q with value x y becomes
			// q=x%20y; an empty collection yields an empty string.
			return string.Join( "&", parameters.AllKeys.SelectMany( key => parameters.GetValues( key ),
				( key, value ) => Uri.EscapeDataString( key ) + "=" + Uri.EscapeDataString( value ) ) );
		}

		public static void PutAll<T>( this ICollection<T> target, IEnumerable<T> source) {
			foreach (T item in source) {
				target.Add( item );
			}
		}
	}
}
