/*
 * Plain data pairing a link type and link string, with an extra integer that defaults to -1.
 */
using System;

namespace SellaTro
{
	public class CachedLink
	{
		public CS_GlobalCollections.ENUM_CachedLinkType LinkType;
		public String Link;
     
		public Int32 Additional = -1;
	}
}
