/*
 * Each frame this feeds a sound component with the state of a vehicle controller: engine RPM,
 * speed and shift flag are copied straight across, and whether the gas pedal counts as pressed and
 * whether the car is reversing are worked out from keyboard axis input or touch buttons. With gas
 * release enabled, a gear change that differs from the last saved gear mutes the pedal and marks a
 * shift. A coroutine then waits the configured time, saves the new gear and clears the shift flag,
 * so the pedal can sound again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoldaTec
{
    public class RCK_RES2 : MonoBehaviour
    {
        /// <summary>
        /// Dead zone on the vertical axis: any value strictly between -0.01 and 0.01, such as
        /// 0.005, counts as a released pedal.
        /// </summary>
        readonly float gasPedalSensity = 0.01f;
        VehicleControl rck;
        RealisticEngineSound res;
        /// <summary>
        /// The last gear the sound has settled on. A mismatch with the controller's gear is how a
        /// shift is detected.
        /// </summary>
        int currentSavedGear = 0;
        /// <summary>
        /// The wait time that the cached _wait was built with. Update compares it with
        /// waitAtShifting to know when to rebuild.
        /// </summary>
        float _waitAtShifting = 0;
        public float waitAtShifting = 0.3f;
        public enum ReleaseGasPedal { True, False };
        public ReleaseGasPedal releaseGasAtShifting;
        GameObject car;
        /// <summary>
        /// One cached yield instruction that every shift coroutine reuses, so none is allocated per
        /// shift.
        /// </summary>
        WaitForSeconds _wait;
        void Start()
        {
            // This runs first so that _wait exists before Update can start any shift coroutine.
            UpdateWait();
            //Get main car controller
            car = gameObject.transform.root.gameObject;
            //Connect to the Rigidbody Car Controller
            rck = car.GetComponent<VehicleControl>();
            //Connect to realisticEngineSound
            res = gameObject.GetComponent<RealisticEngineSound>();
            //Get max speed
            res.carMaxSpeed = rck.carSetting.LimitForwardSpeed;
            //save gear
            currentSavedGear = rck.currentGear;
        }
        void Update()
        {
            // If the controller is missing, the else branch looks it up again on the root object
            // every frame until one is found.
            if(rck != null)
            {
                //Get RPM
                res.engineCurrentRPM = rck.motorRPM;
                //Get speed
                res.carCurrentSpeed = rck.speed;
                //Get shift
                res.isShifting = rck.isShifting;
                if (releaseGasAtShifting == ReleaseGasPedal.True) //Full sound simulation. Set this for 2D / 3D games.
                {
                    if (rck.ControlMode == ControlMode.simple)
                    {
                        if (Input.GetAxis("Vertical") >= gasPedalSensity)
                        {
                            res.isReversing = false;
                            // Until the coroutine saves the new gear, every frame with the
                            // throttle held takes the else branch and keeps the pedal muted.
                            if (currentSavedGear == rck.currentGear)
                            {
                                res.gasPedalPressing = true;
                            }
                            else
                            {
                                res.gasPedalPressing = false;
                                // This overrides the isShifting value copied from the controller
                                // earlier in this frame.
                                res.isShifting = true;
                                StartCoroutine(WaitForShifting());
                            }
                        }
                        else if (Input.GetAxis("Vertical") < gasPedalSensity && Input.GetAxis("Vertical") > -gasPedalSensity)
                        {
                            res.gasPedalPressing = false;
                        }
                        else if (Input.GetAxis("Vertical") <= -gasPedalSensity && rck.currentGear == 0)
                        {
                            if (currentSavedGear == rck.currentGear)
                            {
                                res.gasPedalPressing = true;
                            }
                            else
                            {
                                res.gasPedalPressing = false;
                                res.isShifting = true;
                                StartCoroutine(WaitForShifting());
                            }
                        }
                    }
                    if (rck.ControlMode == ControlMode.touch)
                    {
                        if (rck.accelFwd == 1)
                        {
                            res.isReversing = false;
                            if (currentSavedGear == rck.currentGear)
                            {
                                res.gasPedalPressing = true;
                            }
                            else
                            {
                                res.gasPedalPressing = false;
                                res.isShifting = true;
                                StartCoroutine(WaitForShifting());
                            }
                        }
                        else if (rck.accelBack != -1)
                        {
                            // Releasing forward mutes the pedal only when reverse is not held
                            // (accelBack of -1).
                            res.gasPedalPressing = false;
                        }
                        // This runs after the release above, so reversing above speed 2 in gear 0
                        // turns the pedal back on in the same frame.
                        if (rck.speed > 2 && rck.currentGear == 0 && rck.accelBack == -1)
                        {
                            res.gasPedalPressing = true;
                        }
                    }
                }
                else //Mute on gear only. For 3D vehicles games only.
                {
                    if (rck.ControlMode == ControlMode.simple)
                    {
                        // In this mode there is no shift muting: any input outside the dead zone,
                        // in either direction, presses the pedal.
                        if (Input.GetAxis("Vertical") >= gasPedalSensity || Input.GetAxis("Vertical") <= -gasPedalSensity)
                        {
                            res.gasPedalPressing = true;
                            if (Input.GetAxis("Vertical") >= gasPedalSensity)
                            {
                                res.isReversing = false;
                            }
                        }
                        else if (Input.GetAxis("Vertical") < gasPedalSensity && Input.GetAxis("Vertical") > -gasPedalSensity)
                        {
                            res.gasPedalPressing = false;
                        }
                    }
                    if (rck.ControlMode == ControlMode.touch)
                    {
                        if (rck.accelFwd == 1)
                        {
                            res.isReversing = false;
                            res.gasPedalPressing = true;
                        }
                        else if (rck.accelBack != -1)
                        {
                            res.gasPedalPressing = false;
                        }
                        if (rck.speed > 2 && rck.currentGear == 0 && rck.accelBack == -1)
                        {
                            res.gasPedalPressing = true;
                        }
                    }
                }
                // The wait time is re-read every frame, so edits to waitAtShifting in the
                // inspector take effect on the next shift.
                if (_waitAtShifting != waitAtShifting)
                {
                    UpdateWait();
                }
                // This comes after the input branches, so it wins over their isReversing = false.
                // For example, forward input at speed 5 in gear 0 still ends the frame reversing.
                if (rck.speed > 2 && rck.currentGear == 0)
                {
                    res.isReversing = true;
                }
            }
            else
            {
                rck = car.GetComponent<VehicleControl>();
            }
        }
        void UpdateWait()
        {
            _wait = new WaitForSeconds(waitAtShifting);
            _waitAtShifting = waitAtShifting;
        }
        IEnumerator WaitForShifting()
        {
            yield return _wait;
            // Saving the gear makes the next frame's gear comparison match again, which lets the
            // pedal sound resume.
            currentSavedGear = rck.currentGear;
            res.isShifting = false;
        }
    }
}
