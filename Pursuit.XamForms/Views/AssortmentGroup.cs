/*
 * A list of assortment items carrying its own heading text.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Pursuit.Core;

namespace Pursuit.XamForms.Views
{
	public class AssortmentGroup : List<AssortmentItem>
    {
        public string Heading { get; set; }
        /// <summary>
        /// Returns this same list, not a copy.
        /// </summary>
        public List<AssortmentItem> Items => this;
    }
}
