using UnityEngine;
//Hero counter code
public class HeroExpCounter : MonoBehaviour
{

}
