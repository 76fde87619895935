/*
 * Fires the current boss's primed mine when the animator leaves the state this behaviour is
 * attached to; entering the state does nothing.
 */
using UnityEngine;
using SonicDash.Boss;

public class SMBMineFiring : StateMachineBehaviour
{

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        BossController currentBoss = BossLoader.Instance.CurrentBoss;
        currentBoss.EggmanWeaponController.FirePrimedMine();
    }
}
