/*
 * Replaces each {CHAR} tag in a string with the connected player's character sheet name.
 */
using System;

namespace SellaTro
{
public class CS_MailMerge
{
	public string DoReplacements(string _StringforMerge, CS_ConnectedPlayerData _ConnectedPlayerData)
	{
        //tags
        //{CHAR}

        string Temp = _StringforMerge.Replace("{CHAR}", _ConnectedPlayerData.CharacterSheet.CharacterName);

        return Temp;
	}
}
}
