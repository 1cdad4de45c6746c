/*
 * Drives an alarm: plays the siren sound bank at the object's position when enabled and again
 * after every configured interval, while spinning a 2D light around the Z axis.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public class Syren : MonoBehaviour
    {        
        [SerializeField] private Light2D _light;
        [SerializeField] private float _rotateSpeed;
        [SerializeField] private float _alarmIntervalInSecs;        
        [SerializeField] private SoundBank _syrenAlarmSoundBank;
       
        private float _rotateZ;
        private Timer _alarmTimer = new Timer();

        private void OnEnable()
        {
            _alarmTimer.Start();
            SoundController.Instance.PlaySound(
                transform.position,
                _syrenAlarmSoundBank,
                false,
                false,
                0);
        }

        private void Update()
        {
            // Start is called again before the sound plays, so each interval is counted from the
            // moment this alarm fires.
            if (_alarmTimer.Time >= _alarmIntervalInSecs)
            {
                _alarmTimer.Start();
                SoundController.Instance.PlaySound(
                    transform.position,
                    _syrenAlarmSoundBank,
                    false,
                    false,
                    0);
            }
            // The angle accumulates without wrapping, at _rotateSpeed degrees per second, since
            // Quaternion.Euler takes degrees.
            _rotateZ += Time.deltaTime * _rotateSpeed;
            _light.transform.rotation = Quaternion.Euler(0, 0, _rotateZ);            
        }
    }
}
