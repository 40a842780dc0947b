/*
 * Places a full-capacity picture of a resource collector or storage building in an info dialog.
 * The sprite name is built from the resource, the building kind and the FULL capacity state, and
 * the sprite is loaded from the buildings atlas. The image is sized at three times its native size
 * and moved to a hand-set anchored position chosen by building kind, resource and level.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class GUIInfoStorageImage : MonoBehaviour
{
	public void updateImage(TID tid, EResource res, bool isCollector, int level)
	{
		GetComponent<Image>().enabled = true;
		
		string name = res.ToString().ToLower();
		// Gold collectors use "mine", other collectors use "collector", and anything else uses
		// "storage", so GOLD as a collector gives "gold_mine_full".
		name += "_" + (isCollector ? (res == EResource.GOLD ? "mine" : "collector") : "storage");
		name += "_" + BHUDStorageImage.TCapacity.FULL.ToString().ToLower();
		
		Sprite sprite = SpriteCache<GarnoVikSpriteCache>.Instance.spriteFrameByName(name,"FullAtlas/buildings_and_misc");
		GetComponent<Image>().sprite = sprite;
		
		Vector3 pos = Vector3.zero;
		
		//It seems there is one problem with the aspect ratios not being perfectly correct
		//(Image is rendering in cutted form, so we must use this trick to get the image at complete size)
		GetComponent<Image>().SetNativeSize();
		
		(transform as RectTransform).sizeDelta *= 3;
		
		// The tripled size is kept here and written back after positioning.
		Vector2 size = (transform as RectTransform).sizeDelta;
		
		if (isCollector)
		{
			// Gold collectors get the same position at every level.
			if (res == EResource.GOLD)
			{
				switch (level)
				{
					case 1:
					{
						pos = new Vector3(34, 80, 0);
					}
					break;
					
					default:
					{
						pos = new Vector3(34, 80, 0);
					}
					break;
				}
			}
			else
			{
				// Other collectors: levels 1 and 4 have their own offsets, and every other level
				// uses the default.
				switch (level)
				{
					case 1:
					{
						pos = new Vector3(36.7f, 63.4f, 0);
					}
					break;
					
					case 4:
					{
						pos = new Vector3(36.7f, 68f, 0);
					}
					break;
					
					default:
					{
						pos = new Vector3(34, 68f, 0);
					}
					break;
				}
			}
		}
		else
		{
			// Stone storage: level 2 and above share one position.
			if (res == EResource.STONES)
			{
				switch (level)
				{
					case 1:
					{
						pos = new Vector3(82.2f, 176.5f, 0);
					}
					break;
					
					case 2:
					{
						pos = new Vector3(87.7f, 204.5f, 0);
					}
					break;
					
					default:
					{
						pos = new Vector3(87.7f, 204.5f, 0);
					}
					break;
				}
			}
			else if (res == EResource.GOLD)
			{
				// Gold storage has an entry per level up to 8, and higher levels reuse the level 8
				// position.
				switch (level)
				{
					case 1:
					{
						pos = new Vector3(80, 98, 0);
					}
					break;
					
					case 2:
					{
						pos = new Vector3(80, 112, 0);
					}
					break;
					
					case 3:
					{
						pos = new Vector3(80, 123, 0);
					}
					break;
					
					case 4:
					{
						pos = new Vector3(100, 190, 0);
					}
					break;
					
					case 5:
					{
						pos = new Vector3(100, 194, 0);
					}
					break;
					
					case 6:
					{
						pos = new Vector3(100, 194, 0);
					}
					break;
					
					case 7:
					{
						pos = new Vector3(104, 205, 0);
					}
					break;

					case 8:
					{
						pos = new Vector3(101, 218, 0);
					}
					break;
					
					default:
					{
						pos = new Vector3(101, 218, 0);
					}
					break;
				}
			}
			else
			{
				// Remaining storages follow the gold table except at levels 7 and 8, while their
				// default matches the gold level 8 entry.
				switch (level)
				{
					case 1:
					{
						pos = new Vector3(80, 98, 0);
					}
					break;
					
					case 2:
					{
						pos = new Vector3(80, 112, 0);
					}
					break;
					
					case 3:
					{
						pos = new Vector3(80, 123, 0);
					}
					break;
					
					case 4:
					{
						pos = new Vector3(100, 190, 0);
					}
					break;
					
					case 5:
					{
						pos = new Vector3(100, 194, 0);
					}
					break;
					
					case 6:
					{
						pos = new Vector3(100, 194, 0);
					}
					break;
					
					case 7:
					{
						pos = new Vector3(104, 212, 0);
					}
					break;
					
					case 8:
					{
						pos = new Vector3(101, 220, 0);
					}
					break;
					
					default:
					{
						pos = new Vector3(101, 218, 0);
					}
					break;
				}
			}
		}
		
		(transform as RectTransform).anchoredPosition = pos;
		(transform as RectTransform).sizeDelta = size;
	}
}
