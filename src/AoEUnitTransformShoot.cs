/*
 * Sends no messages; instead adds the level-1 TID_SPELL_UNIT_TRANSFORM spell to the owner's battle
 * map, at a unit owner's cell or a building owner's center cell.
 */
using UnityEngine;


public class AoEUnitTransformShoot : AoEWeapon.IAoEOnShoot
{
    public AoEUnitTransformShoot()
    {
    }

    public void onShoot(AoEWeapon aoeWeapon)
    {
        if (aoeWeapon.isUnit)
        {
            aoeWeapon.unitOwner.battleMap.addSpell( BaseModel<SpellModel>.getByTID( TID.TID_SPELL_UNIT_TRANSFORM, 1), aoeWeapon.unitOwner.cell);
        }
        else {
            aoeWeapon.buildingOwner.battleMap.addSpell(BaseModel<SpellModel>.getByTID(TID.TID_SPELL_UNIT_TRANSFORM, 1), aoeWeapon.buildingOwner.centerCell);
        }
    }
}
