/*
 * Carries animated pulses along a network of connected wire pieces and delivers them to powerable
 * objects. Start links each connection point to a wire in the same dimension whose own connection
 * point lies on it. AcceptIncomingPulse runs a coroutine that moves the pulse along this piece's
 * path according to its shape. At the end of the path it hands the pulse, with any leftover time,
 * to the linked neighbor, or destroys it at a dead end. Split pieces replace the pulse with two
 * new ones. Bursts play a tone whose pitch rises with the shared Pulse.Generation count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Wire : MonoBehaviour
{
    public WireShape Shape;
    /// <summary>
    /// Connection points in this wire's local space; their order sets which end forward travel
    /// starts from and which neighbor is which in _connectedWires.
    /// </summary>
    public Vector3[] Connections;
    /// <summary>
    /// Parallel to Connections: entry i is the neighbor found at Connections[i], or null if none.
    /// </summary>
    Wire[] _connectedWires;

    /// <summary>
    /// Multiplies Pulse.Speed for this piece only, scaling the time a pulse spends on it.
    /// </summary>
    public float PulseSpeedFactor = 1.0f;

    void Start()
    {
        _connectedWires = new Wire[Connections.Length];

        for (var i = 0; i < Connections.Length; i++)
        {
            var connectedPointWorld = transform.TransformPoint(Connections[i]);

            var foundMatchingConnection = false;
            // The first wire found wins; sqrMagnitude below 0.01 means the points are within 0.1
            // units. Each wire builds its own links, so matching happens independently on both
            // sides.
            foreach (var wire in FindObjectsOfType<Wire>())
            {
                if (wire == this)
                    continue;

                // Pieces in different dimensions never link, even when their points touch.
                if (DimensionUtils.GetDimension(wire) != DimensionUtils.GetDimension(this))
                    continue;

                foreach (var wireConnection in wire.Connections)
                {
                    var wireConnectionWorld = wire.transform.TransformPoint(wireConnection);

                    if ((connectedPointWorld - wireConnectionWorld).sqrMagnitude < 0.01f)
                    {
                        _connectedWires[i] = wire;
                        foundMatchingConnection = true;
                        break;
                    }
                }

                if (foundMatchingConnection)
                    break;
            }
        }
    }

    public void AcceptIncomingPulse(Pulse pulse, Vector3 pulseDirection, float pulseTimeOffset = 0.0f)
    {
        // Arguments are packed into one object because a coroutine started by name takes a single
        // parameter; several pulses can run on one wire at once.
        StartCoroutine("CarryPulseAsync", new PulseCarryInfo { Pulse = pulse, Direction = pulseDirection, TimeOffset = pulseTimeOffset });
    }

    public void ClearActivity()
    {
        // Stops every running pulse and burst coroutine on this wire; pulses already in flight
        // stay where they stopped.
        StopAllCoroutines();
    }

    class PulseCarryInfo
    {
        public Pulse Pulse;
        public Vector3 Direction;
        public float TimeOffset;
    }

    /// <summary>
    /// Only an End piece finds targets: objects tagged Powerable, in the same dimension, within
    /// 0.01 units of the wire's center, and with a Flipper whose Flippee is non-null after
    /// FindFlippee.
    /// </summary>
    GameObject[] FindTargetPowerables()
    {
        var powerables = new List<GameObject>();

        if (Shape == WireShape.End)
        {
            foreach (var candidate in GameObject.FindGameObjectsWithTag("Powerable"))
            {
                if (DimensionUtils.GetDimension(candidate) != DimensionUtils.GetDimension(this))
                    continue;

                if (Vector3.Distance(candidate.transform.position,
                                     transform.position) > 0.01f)
                    continue;

                var flipper = candidate.GetComponent<Flipper>();
                if (flipper != null)
                {
                    // Refreshes Flippee before it is tested.
                    flipper.FindFlippee();

                    if (flipper.Flippee != null)
                    {
                        powerables.Add(candidate);
                    }
                }
            }
        }

        return powerables.ToArray();
    }

    IEnumerator CarryPulseAsync(PulseCarryInfo pulseCarryInfo)
    {
        var pulse = pulseCarryInfo.Pulse;
        // Starting from the offset carries over time the pulse overshot on the previous piece: if
        // that piece's limit was 0.50 s and the last frame reached 0.52 s, this piece starts at
        // 0.02 s.
        var pulseTime = pulseCarryInfo.TimeOffset;
        var pulseDirection = pulseCarryInfo.Direction;
        // Travel direction in local axes; the branches below compare it with exact local unit
        // vectors to choose the entry point and exit neighbor.
        var localPulseDirection = VectorUtils.GetIntegerCopy(transform.InverseTransformDirection(pulseDirection).normalized);

        if (Shape == WireShape.End)
        {
            // Forward on an End piece moves from the center outward, covering the distance to
            // Connections[0], then passes to neighbor 0, so the burst plays as the pulse leaves.
            if (localPulseDirection == Vector3.forward)
            {
                StartCoroutine("BurstAsync");
            }

            var pulsePathLength = Vector3.Distance(transform.TransformPoint(Connections[0]),
                                                   transform.position);
            // Pulse.Speed (11 units per second) times PulseSpeedFactor is the pulse speed on every
            // shape; a 5.5-unit path at factor 1 takes 0.5 s.
            var maxPulseTime = pulsePathLength / (Pulse.Speed * PulseSpeedFactor);
            while (pulseTime < maxPulseTime)
            {
                if (localPulseDirection == Vector3.forward)
                {
                    pulse.transform.position = transform.position + transform.TransformDirection(localPulseDirection) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                }
                else
                {
                    // Any other direction starts at Connections[0] and moves inward toward the
                    // center, where it may power targets.
                    pulse.transform.position = transform.TransformPoint(Connections[0]) + transform.TransformDirection(localPulseDirection) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                }

                // Scaled time, so pulses freeze while timeScale is 0.
                pulseTime += Time.deltaTime;
                yield return null;
            }

            // feed the pulse down the next wire
            if (localPulseDirection == Vector3.forward)
            {
                if (_connectedWires[0] != null)
                {
                    // The overshoot past maxPulseTime becomes the next piece's starting offset.
                    _connectedWires[0].AcceptIncomingPulse(pulse, pulseDirection, pulseTime - maxPulseTime);
                }
                else
                {
                    Destroy(pulse.gameObject);
                }
            }
            else
            {
                // At the center of an End, a burst plays and every target found there is powered;
                // the pulse is destroyed whether or not any target exists.
                var targetPowerables = FindTargetPowerables();
                if (targetPowerables.Length > 0)
                {
                    StartCoroutine("BurstAsync");

                    foreach (var powerable in targetPowerables)
                    {
                        // DontRequireReceiver lets targets without an OnPowered method ignore the
                        // message.
                        powerable.SendMessage("OnPowered", SendMessageOptions.DontRequireReceiver);
                    }
                }

                Destroy(pulse.gameObject);
            }
        }
        else if (Shape == WireShape.Line)
        {
            // Forward travels from Connections[0] to Connections[1] and goes on to neighbor 1; any
            // other direction travels from Connections[1] to neighbor 0.
            var pulsePathLength = Vector3.Distance(transform.TransformPoint(Connections[0]),
                                                   transform.TransformPoint(Connections[1]));
            var maxPulseTime = pulsePathLength / (Pulse.Speed * PulseSpeedFactor);
            while (pulseTime < maxPulseTime)
            {
                if (localPulseDirection == Vector3.forward)
                {
                    pulse.transform.position = transform.TransformPoint(Connections[0]) + transform.TransformDirection(localPulseDirection) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                }
                else
                {
                    pulse.transform.position = transform.TransformPoint(Connections[1]) + transform.TransformDirection(localPulseDirection) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                }
                
                pulseTime += Time.deltaTime;
                yield return null;
            }
            
            // feed the pulse down the next wire

            if (localPulseDirection == Vector3.forward)
            {
                if (_connectedWires[1] != null)
                {
                    _connectedWires[1].AcceptIncomingPulse(pulse, pulseDirection, pulseTime - maxPulseTime);
                }
                else
                {
                    Destroy(pulse.gameObject);
                }
            }
            else
            {
                if (_connectedWires[0] != null)
                {
                    _connectedWires[0].AcceptIncomingPulse(pulse, pulseDirection, pulseTime - maxPulseTime);
                }
                else
                {
                    Destroy(pulse.gameObject);
                }
            }
        }
        else if (Shape == WireShape.Split)
        {
            // Three arms. Entering at Connections[0] moving forward sends the children left and
            // right, to neighbors 1 and 2. Entering at Connections[1] moving right sends them
            // right to neighbor 2 and back to neighbor 0. Entering at Connections[2] moving left
            // sends them left to neighbor 1 and back to neighbor 0.
            var localChildDirections = new Vector3[2];
            var childTargetWires = new Wire[2];

            if (localPulseDirection == Vector3.forward)
            {
                localChildDirections[0] = Vector3.left;
                localChildDirections[1] = Vector3.right;

                childTargetWires[0] = _connectedWires[1];
                childTargetWires[1] = _connectedWires[2];
            }
            else if (localPulseDirection == Vector3.right)
            {
                localChildDirections[0] = Vector3.right;
                localChildDirections[1] = Vector3.back;

                childTargetWires[0] = _connectedWires[2];
                childTargetWires[1] = _connectedWires[0];
            }
            else if (localPulseDirection == Vector3.left)
            {
                localChildDirections[0] = Vector3.left;
                localChildDirections[1] = Vector3.back;

                childTargetWires[0] = _connectedWires[1];
                childTargetWires[1] = _connectedWires[0];
            }

            // A single arm length, from Connections[0] to the center, times both the inward leg
            // and each child's outward leg.
            var distanceToCenter = Vector3.Distance(transform.TransformPoint(Connections[0]), transform.position);
            var maxPulseTime = distanceToCenter / (Pulse.Speed * PulseSpeedFactor);
            while (pulseTime < maxPulseTime)
            {
                if (localPulseDirection == Vector3.forward)
                {
                    pulse.transform.position = transform.TransformPoint(Connections[0]) + transform.TransformDirection(localPulseDirection) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                }
                else if (localPulseDirection == Vector3.right)
                {
                    pulse.transform.position = transform.TransformPoint(Connections[1]) + transform.TransformDirection(localPulseDirection) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                }
                else if (localPulseDirection == Vector3.left)
                {
                    pulse.transform.position = transform.TransformPoint(Connections[2]) + transform.TransformDirection(localPulseDirection) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                }

                pulseTime += Time.deltaTime;
                yield return null;
            }

            // The incoming pulse ends at the center, and two new pulses from the pulse resource
            // take over in this wire's dimension.
            Destroy(pulse.gameObject);

            StartCoroutine("BurstAsync");

            var pulsePrefab = Resources.Load<GameObject>("pulse");
            var childPulse1 = (Instantiate(pulsePrefab, transform.position, Quaternion.identity) as GameObject).GetComponent<Pulse>();
            childPulse1.name = pulsePrefab.name;
            DimensionUtils.SetDimension(childPulse1, DimensionUtils.GetDimension(this), true);
            var childPulse2 = (Instantiate(pulsePrefab, transform.position, Quaternion.identity) as GameObject).GetComponent<Pulse>();
            childPulse2.name = pulsePrefab.name;
            DimensionUtils.SetDimension(childPulse2, DimensionUtils.GetDimension(this), true);

            Terminal.RegisterDispatch(childPulse1);
            Terminal.RegisterDispatch(childPulse2);

            // Example: a 0.30 s arm reached at 0.32 s gives both children a 0.02 s head start.
            pulseTime -= maxPulseTime; // add the overflow to the child pulses

            while (pulseTime < maxPulseTime)
            {
                childPulse1.transform.position = transform.position + transform.TransformDirection(localChildDirections[0]) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                childPulse2.transform.position = transform.position + transform.TransformDirection(localChildDirections[1]) * pulseTime * (Pulse.Speed * PulseSpeedFactor);
                pulseTime += Time.deltaTime;
                yield return null;
            }

            if (childTargetWires[0] != null)
            {
                // Children are handed on with their world-space direction, the same way a single
                // pulse would be.
                childTargetWires[0].AcceptIncomingPulse(childPulse1, transform.TransformDirection(localChildDirections[0]), pulseTime - maxPulseTime);
            }
            else
            {
                Destroy(childPulse1.gameObject);
            }

            if (childTargetWires[1] != null)
            {
                childTargetWires[1].AcceptIncomingPulse(childPulse2, transform.TransformDirection(localChildDirections[1]), pulseTime - maxPulseTime);
            }
            else
            {
                Destroy(childPulse2.gameObject);
            }
        }
        else if (Shape == WireShape.Turn)
        {
            // A quarter circle whose radius is the distance from Connections[0] to the center; a
            // radius of 2 gives a path of π ≈ 3.14 units.
            var radius = Vector3.Distance(transform.TransformPoint(Connections[0]),
                                          transform.position);
            var pulsePathLength = radius * (Mathf.PI / 2.0f);
            var maxPulseTime = pulsePathLength / (Pulse.Speed * PulseSpeedFactor);
            while (pulseTime < maxPulseTime)
            {
                float theta = 0.0f;
                if (localPulseDirection == Vector3.forward)
                {
                    theta = (pulseTime / maxPulseTime) * Mathf.PI / 2.0f;
                }
                else
                {
                    theta = (1.0f - pulseTime / maxPulseTime) * Mathf.PI / 2.0f;
                }

                // Equals (1 - cos θ, 0, sin θ - 1) times the radius: θ = 0 is local (0, 0, -r) and
                // θ = π/2 is (r, 0, 0), an arc around (r, 0, -r). Reverse travel runs θ from π/2
                // down to 0.
                pulse.transform.position = transform.TransformPoint(new Vector3(Mathf.Sin(theta - Mathf.PI / 2.0f) + 1.0f, 0.0f, Mathf.Sin(theta) - 1.0f) * radius);
                
                pulseTime += Time.deltaTime;
                yield return null;
            }
            
            // feed the pulse down the next wire

            if (localPulseDirection == Vector3.forward)
            {
                if (_connectedWires[1] != null)
                {
                    // Forward exits along the wire's right axis into neighbor 1, and reverse exits
                    // along its back axis into neighbor 0; the outgoing direction is set here
                    // rather than passing the incoming one through.
                    _connectedWires[1].AcceptIncomingPulse(pulse, transform.right, pulseTime - maxPulseTime);
                }
                else
                {
                    Destroy(pulse.gameObject);
                }
            }
            else
            {
                if (_connectedWires[0] != null)
                {
                    _connectedWires[0].AcceptIncomingPulse(pulse, -transform.forward, pulseTime - maxPulseTime);
                }
                else
                {
                    Destroy(pulse.gameObject);
                }
            }
        }
        else if (Shape == WireShape.Slope)
        {
            // The same quarter circle as Turn, but in the local y-z plane: it rises from (0, 0,
            // -r) to (0, r, 0) and exits upward into neighbor 1 going forward.
            var radius = Vector3.Distance(transform.TransformPoint(Connections[0]),
                                          transform.position);
            var pulsePathLength = radius * (Mathf.PI / 2.0f);
            var maxPulseTime = pulsePathLength / (Pulse.Speed * PulseSpeedFactor);
            while (pulseTime < maxPulseTime)
            {
                float theta = 0.0f;
                if (localPulseDirection == Vector3.forward)
                {
                    theta = (pulseTime / maxPulseTime) * Mathf.PI / 2.0f;
                }
                else
                {
                    theta = (1.0f - pulseTime / maxPulseTime) * Mathf.PI / 2.0f;
                }

                pulse.transform.position = transform.TransformPoint(new Vector3(0.0f, Mathf.Sin(theta - Mathf.PI / 2.0f) + 1.0f, Mathf.Sin(theta) - 1.0f) * radius);
                
                pulseTime += Time.deltaTime;
                yield return null;
            }
            
            // feed the pulse down the next wire

            if (localPulseDirection == Vector3.forward)
            {
                if (_connectedWires[1] != null)
                {
                    _connectedWires[1].AcceptIncomingPulse(pulse, transform.up, pulseTime - maxPulseTime);
                }
                else
                {
                    Destroy(pulse.gameObject);
                }
            }
            else
            {
                if (_connectedWires[0] != null)
                {
                    _connectedWires[0].AcceptIncomingPulse(pulse, -transform.forward, pulseTime - maxPulseTime);
                }
                else
                {
                    Destroy(pulse.gameObject);
                }
            }
        }
    }

    IEnumerator BurstAsync()
    {
        // Each burst plays at 1.25 raised to the shared Pulse.Generation and then increments it,
        // so successive bursts anywhere rise in pitch: 1.0, 1.25, 1.5625.
        var burstPrefab = Resources.Load<GameObject>("burst");
        var burst = Instantiate(burstPrefab, transform.position, Quaternion.identity) as GameObject;
        burst.name = burstPrefab.name;

        DimensionUtils.SetDimension(burst, DimensionUtils.GetDimension(this), true);
        
        burst.audio.pitch = Mathf.Pow(1.25f, Pulse.Generation);
        burst.audio.Play();
        Pulse.Generation++;

        // WaitForSeconds counts scaled time, so the burst is removed after one second of game
        // time.
        yield return new WaitForSeconds(1.0f);
        Destroy(burst);
    }
}
