/*
 * Holds four equip slots of spell TIDs, each starting as TID_NONE. After a change, all four slots
 * are sent to the server as integer strings with CMD.SetSpell. A save key records whether any real
 * spell was ever equipped; it is read once in the constructor and written on the first non-empty
 * equip.
 */
using System.Collections.Generic;
using GarnoVik;
using GarnoVik.Game;

public class SpellEquipped
{
    public const int MAX_SPELLS_EQUIPPED = 4;
    List<TID> _spells;

    bool _firstEquipDone;

	public SpellEquipped()
    {
        _spells = new List<TID>();

        // The slots always exist, so positions 0 to 3 are valid indexes and any other pos throws
        // from the list indexer.
        for (int i = 0; i < MAX_SPELLS_EQUIPPED; ++i)
        {
            _spells.Add(TID.TID_NONE);
        }

        string swEquipSpellFirstTime = SaveSys.getString("EQUIP_SPELL_FIRST_TIME", string.Empty, SaveSys.Mode.Local);
        _firstEquipDone = !string.IsNullOrEmpty(swEquipSpellFirstTime);
    }

    public void equipSpell(TID tid, int pos, bool notifyServer = true)
    {
        _spells[pos] = tid;

        // equipSpell can be told to skip the server, and it also skips it while a scene is
        // loading; swapSpellPos and unEquipSpell always send.
        if (notifyServer && !SceneManager.Instance.isLoadingScene())
        {
            string[] equippedArray = new string[MAX_SPELLS_EQUIPPED];

            for (int i = 0; i < MAX_SPELLS_EQUIPPED; ++i)
            {
                equippedArray[i] = _spells[i].ToStringAsInt();
            }

            Client.sendCmd(CMD.SetSpell, this, equippedArray);
        }

        // Written only once per flag state; it is read in Local mode but written in
        // LocalGoogleCloud mode.
        if (!_firstEquipDone && tid != TID.TID_NONE)
        {
            _firstEquipDone = true;
            SaveSys.setString("EQUIP_SPELL_FIRST_TIME", "1", SaveSys.Mode.LocalGoogleCloud);
        }
    }

    public void swapSpellPos(int pos1, int pos2)
    {
        TID p1TID = _spells[pos1];
        _spells[pos1] = _spells[pos2];
        _spells[pos2] = p1TID;

        string[] equippedArray = new string[MAX_SPELLS_EQUIPPED];

        for (int i = 0; i < MAX_SPELLS_EQUIPPED; ++i)
        {
            equippedArray[i] = _spells[i].ToStringAsInt();
        }

        Client.sendCmd(CMD.SetSpell, this, equippedArray);
    }

    public void unEquipSpell(int pos)
    {
        _spells[pos] = TID.TID_NONE;

        string[] equippedArray = new string[MAX_SPELLS_EQUIPPED];

        for (int i = 0; i < MAX_SPELLS_EQUIPPED; ++i)
        {
            equippedArray[i] = _spells[i].ToStringAsInt();
        }

        Client.sendCmd(CMD.SetSpell, this, equippedArray);
    }

    public TID getSpellByPos(int pos)
    {
        return _spells[pos];
    }

    /// <summary>
    /// Returns the live list, so a caller's changes alter the slots without any server update.
    /// </summary>
    public List<TID> getSpells()
    {
        return _spells;
    }

    public bool haveSpellsEquipped()
    {
        for (int i = 0; i < _spells.Count; ++i)
        {
            if (_spells[i] != TID.TID_NONE)
                return true;
        }

        return false;
    }

    public bool isEquipped(TID tid)
    {
        for (int i = 0; i < _spells.Count; ++i)
        {
            if (_spells[i] == tid)
                return true;
        }

        return false;
    }
}
