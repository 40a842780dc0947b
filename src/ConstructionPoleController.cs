/*
 * Shows construction poles around an entity while it is being upgraded, removed or repaired.
 * initListeners must be called before any events arrive. Start events ask the battle map's
 * complement factory to set up posts for this controller, which collects them through addPole.
 * Finish events scale each pole back to 1 and free it to the pole pool. The component never runs
 * per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConstructionPoleController : MonoBehaviour {

    List<Transform> _poles;
    BattleMapEntityController _battleMapEntityController;

	void Awake () {
        // Disabling the component stops Unity's per-frame callbacks; all work is event-driven.
        enabled = false;
        _poles = new List <Transform>();
	}

    public void initListeners(BattleMapEntityController battleMapEntityController) {
        _battleMapEntityController = battleMapEntityController;
        _battleMapEntityController.getListeners().addCanBuildListener(moveBuilding, 1);
        _battleMapEntityController.getListeners().addStartUpgradeListener(startUpgrade);
        _battleMapEntityController.getListeners().addFinishUpgradeListener(finishUpgrade);  
        // Remove and repair starts reuse startUpgrade; their finishes go through finishRemove.
        _battleMapEntityController.getListeners().addStartRemoveListener(startUpgrade);
        _battleMapEntityController.getListeners().addFinishRemoveListener(finishRemove);  
        _battleMapEntityController.getListeners().addStartRepairListener(startUpgrade);
        _battleMapEntityController.getListeners().addFinishRepairListener(finishRemove);
    }

    private void onBattleMapLoaded() {
        if (_battleMapEntityController != null ) {
            if (_battleMapEntityController.isUpgrading() || _battleMapEntityController.isRemoving()) {
                startUpgrade();
            }
        }
    }

    private void startUpgrade() {
        loadPoles();
    }

    /// <summary>
    /// Treats a finished removal or repair as a successful upgrade finish, which only clears the
    /// poles.
    /// </summary>
    private void finishRemove() {
        finishUpgrade(true);
    }

    private void finishUpgrade(bool successful) {        
        clearPoles();
    }

    /// <summary>
    /// The canBuild value is ignored. If a building under work is moved and has no poles, the poles
    /// are loaded again; it always returns true.
    /// </summary>
    private bool moveBuilding(bool canBuild) {
        if (_battleMapEntityController.isUpgrading() || _battleMapEntityController.isRemoving()) {
            if (_poles == null || _poles.Count == 0) {
                loadPoles();
            }
        }

        return true;
    }
    
    public void addPole(Transform pole) {
        if (_poles == null) {
            _poles = new List <Transform>();
        }

        _poles.Add(pole);
    }

    #region poles management
      private void loadPoles() {        
        // Passes this controller to the factory together with the entity the poles are for.
        Singleton<BattleMap>.Instance.getComplementFactory().setupConstructionPosts(_battleMapEntityController.getBattleMapGameEntity(), this);
      }

      private void clearPoles() {
          if (_poles != null) {            
              // Each pole's scale is reset to 1 before it goes back to the pool, so the next user
              // gets it at normal size.
              for (int i = _poles.Count - 1; i >= 0; i--) {
                  _poles[i].setScale(1,1,1);
                  PoolSystem.buildingConstructionPolesPrefabPool.free(_poles[i].gameObject);
              }
            
            _poles.Clear();
        }
    }
    #endregion poles management

    void OnDestroy() {
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting) {
            return;
        }

        // Poles are freed before the listeners are removed; all of this is skipped during a reload
        // or quit.
        clearPoles();

        _battleMapEntityController.getListeners().removeCanBuildListener(moveBuilding);
        _battleMapEntityController.getListeners().removeStartUpgradeListener(startUpgrade);
        _battleMapEntityController.getListeners().removeFinishUpgradeListener(finishUpgrade);    
        _battleMapEntityController.getListeners().removeStartRemoveListener(startUpgrade);
        _battleMapEntityController.getListeners().removeFinishRemoveListener(finishRemove);  
        _battleMapEntityController.getListeners().removeStartRepairListener(startUpgrade);
        _battleMapEntityController.getListeners().removeFinishRepairListener(finishRemove);
    }
}
