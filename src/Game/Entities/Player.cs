/*
 * Drives the player's snake along a Bezier spline. Each physics step advances the spline distance
 * by speed, moves the rigidbody there, and offsets a head point sideways and upward from input and
 * simple gravity. It then drags a chain of tail balls along a recorded path of head positions.
 * Blocks found ahead by a sphere cast stop the advance and cost one life and one tail ball per
 * hit, or are destroyed for score while the invincibility timer runs. ResetPlayer, then
 * ResetPosition, then Play must run before FixedUpdate acts; lateral and floor limits arrive
 * through SetLimits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Game.InputControllers;

namespace Game.Entities
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public class Player : MonoBehaviour
    {
        [SerializeField]
        Animator m_animator = default;
        [SerializeField]
        TextMeshPro m_lifeText = default;
        [SerializeField]
        TailElement m_tailElementPrefab = default;
        [SerializeField]
        GameObject m_head = default;
        [SerializeField]
        ParticleSystem m_invincibleFx = default;
        [SerializeField]
        ParticleSystem m_sparkFx = default;
        [SerializeField]
        ParticleSystem m_speedFx = default;
        [SerializeField]
        LayerMask m_whatIsBlock;
        [SerializeField]
        Transform m_cameraTarget = default;
        [SerializeField]
        float m_cameraFollowPourcentX = 0.5f;
        [SerializeField]
        CameraFollow m_camera = default;

        /// <summary>
        /// Cached in Awake so emission can be toggled later without fetching it from each
        /// ParticleSystem again.
        /// </summary>
        ParticleSystem.EmissionModule m_invincibleFxEmisionModule;
        ParticleSystem.EmissionModule m_sparkFxEmisionModule;
        ParticleSystem.EmissionModule m_speedFxEmisionModule;

        int m_score;
        /// <summary>
        /// Each life point is one tail ball: ResetPosition and AddLife add a ball per point, and a
        /// damaging hit removes a point at once and a ball when the Block coroutine ends.
        /// </summary>
        int m_life = 5;
        Vector3 m_headPosition;

        /// <summary>
        /// Head offset from the spline point: m_posX across the road, m_posY above it, with
        /// m_speedY the vertical velocity used for gravity and rebounds.
        /// </summary>
        float m_posX;
        float m_posY;
        float m_speedY;

        List<TailElement> m_tail = new List<TailElement>();
        bool m_falling;
        Vector3 m_fallingSpeed;
        float m_rotationSpeed;
        /// <summary>
        /// Extra distance added to the roll computation while a hit ball is being removed in Block;
        /// zero otherwise.
        /// </summary>
        float m_deathDistance;

        /// <summary>
        /// Spacing between the first and second tail ball. Block shrinks it toward zero so the
        /// second ball slides into the place of the hidden first one.
        /// </summary>
        float m_fakeDist;

        public float distBetweenBalls = 1f;
        /// <summary>
        /// Ball radius, set to half of distBetweenBalls in ResetPlayer and used for limits, head
        /// offset and the sphere cast.
        /// </summary>
        float m_halfDistBetweenBalls = 1f;

        /// <summary>
        /// Offsets from the spline point, rewritten on each SetLimits call and drawn by
        /// OnDrawGizmos.
        /// </summary>
        float m_xLimitMin = -1f;
        float m_xLimitMax = 1f;
        float m_yLimitMin = 1f;
        bool m_moving = true;

        float m_invincibleTimer;

        [SerializeField]
        BezierSpline m_splineToFollow;

        bool m_destroyed;
        bool m_canTakeDamage = true;

        /// <summary>
        /// Recorded head positions, oldest first. Tail balls are placed by walking this list
        /// backward, and FixedUpdate trims its front.
        /// </summary>
        List<Vector3> m_snakePositions = new List<Vector3>();
        Block m_killingBlock;
        /// <summary>
        /// Time spent pressing against blocks. It shortens the Block coroutine so repeated hits are
        /// consumed faster, and resets when a block breaks.
        /// </summary>
        float m_blockedTime;

        bool m_playing;
        int m_reboundCount;

        public event System.Action onDied;
        public event System.Action<int> onScoreChange;

        public Rigidbody rigidbody {
            get;
            private set;
        }

        public float posX {
            get {
                return m_posX;
            }
        }

        public float posY {
            get {
                return m_posY;
            }
        }

        public float speed {
            get; private set;
        }

        public bool isDead {
            get {
                return m_destroyed;
            }
        }

        public int life
        {
            get {
                return m_life;
            }

            private set {
                m_life = value;
                // The label shows life minus one, floored at 0, so life 1 reads 0; any value at or
                // below zero calls Die.
                m_lifeText.text = Mathf.Max(0, value - 1).ToString();
                if (m_life <= 0) {
                    Die();
                }
            }
        }

        public int score
        {
            get {
                return m_score;
            }

            private set {
                m_score = value;

                if (onScoreChange != null) {
                    onScoreChange(m_score);
                }
            }
        }
        public bool invincible
        {
            get {
                return m_invincibleTimer > 0f;
            }
            // The timer is the real state, since invincible reads true while it is above zero.
            // Setting it also toggles the particle emission and the camera field of view.
            private set {
                invincibleParticle = value;
                m_camera.SetFov(value);
                if (value) { m_invincibleTimer = 5.2f; } else m_invincibleTimer = 0f;
            }
        }

        bool invincibleParticle { set { m_invincibleFxEmisionModule.enabled = value; } }

        public float splineDist {
            get; private set;
        }

        public bool isOnFire {
            get; private set;
        }

        private void Awake()
        {
            rigidbody = GetComponent<Rigidbody>();
            m_invincibleFxEmisionModule = m_invincibleFx.emission;
            m_sparkFxEmisionModule = m_sparkFx.emission;
            m_speedFxEmisionModule = m_speedFx.emission;
        }

        /// <summary>
        /// Must precede ResetPosition. It destroys the old tail balls and replaces the list, so
        /// ResetPosition can rebuild the tail from the new life value. The prefab's skin is set
        /// first so balls made afterward use the selected material.
        /// </summary>
        public void ResetPlayer()
        {
            score = 0;
            m_halfDistBetweenBalls = distBetweenBalls / 2f;

            m_fakeDist = distBetweenBalls;

            invincible = false;
            life = GameManager.config.game.player.baseLife;
            speed = GameManager.config.game.player.baseSpeed;
            splineDist = 4f;
            isOnFire = false;
            m_destroyed = false;
            m_playing = false;

            m_falling = false;
            m_fallingSpeed = Vector3.zero;

            m_posX = 0f;
            m_posY = 0f;
            m_speedY = 0f;

            m_killingBlock = null;

            m_blockedTime = 0f;

            for (int i = 0; i < m_tail.Count; i++)
            {
                Destroy(m_tail[i].gameObject);
            }

            m_speedFxEmisionModule.enabled = false;

            m_tailElementPrefab.SetSkin(GameManager.assets.skinMaterials[GameManager.datas.selectedSkinId]);
            m_tail = new List<TailElement>();

            m_cameraTarget.localPosition = new Vector3(0, GameManager.config.game.player.camera.height, GameManager.config.game.player.camera.distance);
            m_cameraTarget.localRotation = Quaternion.Euler(GameManager.config.game.player.camera.angle, 0f, 0f);
        }

        public void ChangeSkin()
        {
            m_tailElementPrefab.SetSkin(GameManager.assets.skinMaterials[GameManager.datas.selectedSkinId]);

            for (int i = 0; i < m_tail.Count; i++) {
                m_tail[i].SetSkin(GameManager.assets.skinMaterials[GameManager.datas.selectedSkinId]);
            }
        }

        /// <summary>
        /// When falling, only the offsets are reset, so the head returns to the road. Otherwise the
        /// tail balls hidden by Kill are shown again, and six life points with six new balls are
        /// added. Both paths start invincibility and clear the dead flag so FixedUpdate runs again.
        /// </summary>
        public void Revive()
        {
            if (m_falling) {
                m_falling = false;
                m_posX = 0f;
                m_posY = 0f;
            } else {

                for (int i = 0; i < m_tail.Count; i++) {
                    m_tail[i].gameObject.SetActive(true);
                }

                AddLife(6);

            }

            invincible = true;
            m_destroyed = false;
        }

        public void ResetPosition()
        {
            m_snakePositions.Clear();

            Vector3 pos = m_splineToFollow.GetPointInWorldFromdist(splineDist);
            transform.position = pos;

            Vector3 direction = m_splineToFollow.GetDirectionFromdist(splineDist);
            float angle = m_splineToFollow.GetAngleFromdist(splineDist);
            Vector3 normal = m_splineToFollow.GetNormalFromdist(splineDist);

            // Rolls the spline normal by the spline's angle around the travel direction; the cross
            // product then gives the up vector for LookRotation, the same orientation Move applies
            // each step.
            normal = Quaternion.AngleAxis(angle, direction) * normal;

            Vector3 localPosY = Vector3.Cross(normal, direction);

            transform.rotation = Quaternion.LookRotation(direction, localPosY);

            // The head sits half a ball behind the spline point, shifted sideways by m_posX.
            m_headPosition = transform.position + transform.forward * -m_halfDistBetweenBalls + transform.right * m_posX;
            m_head.transform.position = m_headPosition;

            // Seeds the path with a point 6 units back along -Z, where the road starts, so the
            // tail has history to follow on the first step.
            m_snakePositions.Add(m_headPosition - Vector3.forward * 6f);
            m_snakePositions.Add(m_headPosition);

            // Creates one ball per life point, the first at the head and each next one
            // distBetweenBalls behind the previous.
            AddTailElements(life);
        }

        /// <summary>
        /// Hides every tail ball behind an explosion effect, then goes through Die, which does
        /// nothing if the player is already destroyed.
        /// </summary>
        public void Kill()
        {
            for (int i = 0; i < m_tail.Count; i++) {
                Instantiate(GameManager.assets.ballExplosionFx, m_tail[i].transform.position, Quaternion.identity);
                m_tail[i].gameObject.SetActive(false);
            }

            Die();
        }

        /// <summary>
        /// The lateral limits are inset by the ball radius, so the ball's edge meets the limit
        /// rather than its center; with distBetweenBalls 1, limits of -3 and 3 become -2.5 and 2.5.
        /// If the new floor is above the head, the head is lifted onto it with the upward speed
        /// that covers the gap in one frame.
        /// </summary>
        public void SetLimits(float min, float max, float height)
        {
            m_xLimitMin = min + m_halfDistBetweenBalls;
            m_xLimitMax = max - m_halfDistBetweenBalls;
            m_yLimitMin = height;

            if (m_posY < m_yLimitMin)
            {
                m_speedY = (m_yLimitMin - m_posY) / Time.deltaTime;
                m_posY = m_yLimitMin;
            }
        }

        void Move()
        {
            Vector3 pos = m_splineToFollow.GetPointInWorldFromdist(splineDist);
            rigidbody.MovePosition(pos);

            Vector3 direction = m_splineToFollow.GetDirectionFromdist(splineDist);
            float angle = m_splineToFollow.GetAngleFromdist(splineDist);
            Vector3 normal = m_splineToFollow.GetNormalFromdist(splineDist);

            normal = Quaternion.AngleAxis(angle, direction) * normal;

            Vector3 localPosY = Vector3.Cross(normal, direction);

            rigidbody.MoveRotation(Quaternion.LookRotation(direction, localPosY));
        }

        public void Play()
        {
            m_playing = true;
        }

        /// <summary>
        /// Its body runs only once until m_destroyed is cleared again; it cuts spark emission and
        /// raises onDied.
        /// </summary>
        void Die()
        {
            if (!m_destroyed) {
                m_sparkFxEmisionModule.rateOverTime = 0f;
                m_destroyed = true;

                if (onDied != null) {
                    onDied();
                }
            }
        }

        private void FixedUpdate()
        {
            // Does nothing before Play, and after death unless the player is still falling off the
            // road.
            if (m_destroyed && !m_falling || !m_playing) {
                return;
            }

            Vector3 oldPosition = m_headPosition;

            if (!m_falling)
            {
                #region control

                // Input is scaled by the configured sensitivity and clamped to the limits from
                // SetLimits.
                m_posX = Mathf.Clamp(m_posX + InputManager.moveDelta.x * GameManager.config.game.player.sensitivity, m_xLimitMin, m_xLimitMax);

                // Gravity acts only above the floor. Landing with a downward speed faster than 0.1
                // bounces the head back at half that speed, with the overshoot mirrored at half;
                // otherwise it settles. Example: floor 0, posY -0.2, speedY -4 give posY 0.1 and
                // speedY 2.
                if (m_yLimitMin < m_posY) {
                    m_speedY += -9.81f * Time.fixedDeltaTime;
                    m_posY += m_speedY * Time.fixedDeltaTime;

                    if (m_posY < m_yLimitMin) {
                        // A raised floor catches the head at any x, but the road floor catches it
                        // only within ±1.25. Outside that range the head keeps sinking, and the
                        // check below turns it into a fall.
                        if ((m_posX <= 1.25f && m_posX >= -1.25f && m_yLimitMin <= 0.01f) || m_yLimitMin > 0f) {
                            if (m_speedY < -0.1f) {
                                if (m_reboundCount < 2) { m_reboundCount += 1; }
                                m_speedY = -m_speedY * 0.5f;
                                m_posY = m_yLimitMin + (m_yLimitMin - m_posY) * 0.5f;
                            } else {
                                m_speedY = 0f;
                                m_posY = m_yLimitMin;
                                m_reboundCount = 0;
                            }
                        }
                    }
                }

                m_cameraTarget.localPosition = new Vector3(m_posX * m_cameraFollowPourcentX, GameManager.config.game.player.camera.height + m_posY, GameManager.config.game.player.camera.distance);

                m_headPosition = transform.position + transform.forward * -m_halfDistBetweenBalls + transform.up * m_posY + transform.right * m_posX;

                #endregion
                #region DeathCheck

                if (m_posY <= 0.01f)
                {
                    // At road level, beyond ±1.25 the player falls: Die fires, and the fall
                    // continues along the last head motion, scaled to the current speed.
                    if (m_posX > 1.25f || m_posX < -1.25f) {

                        m_falling = true;
                        Die();
                        m_fallingSpeed = (m_headPosition - oldPosition).normalized * speed;
                    } else {
                        // Sparks grow toward the edge, where 1.5625 is 1.25 squared: x 1 gives 100
                        // - 200 * 0.5625 = -12.5, clamped to 0, and x 1.2 gives 75.5.
                        m_sparkFxEmisionModule.rateOverTime = Mathf.Max(0f, 100f - 200f * (1.5625f - m_posX * m_posX));
                    }
                } 
                #endregion

            } else {
                // While falling, the head drops under a constant pull of 5 along the player's down
                // axis and ignores input and limits.
                m_fallingSpeed += transform.up * -5f * Time.fixedDeltaTime;
                m_headPosition += m_fallingSpeed * Time.fixedDeltaTime;
            }

            Vector3 move = m_headPosition - oldPosition;
            // Rolling distance for this step, plus the extra from Block while a ball is being
            // removed.
            float dist = move.magnitude + m_deathDistance;

            m_snakePositions.Add(m_headPosition);

            m_head.transform.position = m_headPosition;
            // The first tail ball follows the head exactly, and the rest are spaced along the path
            // below.
            m_tail[0].transform.position = m_headPosition;

            Vector3 axis = Vector3.Cross(move, transform.up).normalized;

            if (!m_falling)
            {
                // Speed grows by the configured amount per second; invincibility multiplies only
                // this step's travel, not the stored speed.
                speed += Time.fixedDeltaTime * GameManager.config.game.player.speedPerSeconds;

                float frameDist = speed * (invincible ? GameManager.config.game.player.invincibleSpeedMultiplier : 1) * Time.fixedDeltaTime;

                // The sphere, one ball in radius, starts just behind and half a ball above the
                // head. It sweeps forward 1.5 times this step's travel plus 0.1, so a block is
                // found before the head would pass it.
                if (Physics.SphereCast(m_headPosition + transform.up * m_halfDistBetweenBalls + transform.forward * -0.1f, m_halfDistBetweenBalls, transform.forward, out RaycastHit hit, frameDist * 1.5f + 0.1f, m_whatIsBlock))
                {
                    Block block = hit.collider.GetComponent<Block>();

                    if (block != null) {

                        // Only a block within 0.26 of the head laterally stops the advance;
                        // otherwise the head passes beside it.
                        if (m_posX <= block.transform.localPosition.x + 0.26f && m_posX >= block.transform.localPosition.x - 0.26f) {

                            m_blockedTime += Time.fixedDeltaTime;

                            if (invincible) {

                                score += block.life;
                                block.Destroy();

                                if (block.isSpecial) {

                                    invincible = true;
                                }

                            } else if (m_canTakeDamage) {

                                // Each hit costs one life and gives one point. When TakeDamages
                                // returns true, a special block grants invincibility and the push
                                // timer resets. The Block coroutine then removes a tail ball and
                                // holds off further damage until it ends.
                                life -= 1;
                                score += 1;

                                if (block.TakeDamages(1)) {
                                    if (block.isSpecial) {

                                        invincible = true;
                                    }

                                    m_blockedTime = 0f;
                                }

                                Instantiate(GameManager.assets.ballExplosionFx, m_headPosition, Quaternion.identity);
                                StartCoroutine(Block());
                            }

                            // A block hit caps speed at 30.
                            if (speed > 30) {
                                speed = 30;
                            }

                            // Pins the player just short of the block each step it is hit, so the
                            // head stays against it.
                            splineDist = block.splineDist - 0.01f;

                        } else {
                            splineDist += frameDist;
                        }
                    } else {
                        splineDist += frameDist;
                    }
                } else {
                    splineDist += frameDist;
                }

                Move();

                // Rotation in units of 180 degrees, computed as dist / (pi * distBetweenBalls).
                // Example: moving 1 with distBetweenBalls 1 gives about 0.318, which is 57.3
                // degrees once multiplied by 180 below.
                m_rotationSpeed = dist / (Mathf.PI * distBetweenBalls);

            } else {
                // While falling, spin decays by 1% per step.
                m_rotationSpeed *= 0.99f;
            }

            m_tail[0].Rotate(axis, -(m_rotationSpeed * 180f));
            m_tail[0].transform.rotation = transform.rotation;

            // Walks the path backward from the point before the newest. For each ball it sums
            // distance from the previous ball through older points until the spacing is exceeded,
            // then places the ball on the last segment; ball 1 uses m_fakeDist and the rest use
            // distBetweenBalls.
            int indexSnake = m_snakePositions.Count - 2;

            for (int i = 1; i < m_tail.Count; i++)
            {
                Vector3 newPos = m_tail[i - 1].transform.position;

                float distBetween = Vector3.Distance(newPos, m_snakePositions[indexSnake]);
                bool foundPos = false;

                while (!foundPos && indexSnake > 0)
                {
                    if (distBetween > (i == 1 ? m_fakeDist : distBetweenBalls)) {

                        foundPos = true;

                    } else {

                        newPos = m_snakePositions[indexSnake];
                        indexSnake -= 1;
                        distBetween += Vector3.Distance(newPos, m_snakePositions[indexSnake]);
                    }
                }

                // Example: spacing 1, distance 0.4 to the first point and 0.8 on to the next make
                // 1.2, so the ball lands 1 - (1.2 - 0.8) = 0.6 beyond the first point toward the
                // second.
                m_tail[i].transform.position = newPos + (m_snakePositions[indexSnake] - newPos).normalized * ((i == 1 ? m_fakeDist : distBetweenBalls) - (distBetween - Vector3.Distance(newPos, m_snakePositions[indexSnake])));
                m_tail[i].transform.rotation = transform.rotation;

                axis = Vector3.Cross(m_tail[i].transform.position - newPos, transform.up).normalized;
                m_tail[i].Rotate(axis, m_rotationSpeed * 180);
            }

            // Removes points from the front, keeping two points older than the one the last ball
            // was placed toward.
            indexSnake -= 1;

            if (indexSnake > 1) {
                m_snakePositions.RemoveRange(0, indexSnake - 1);
            }

            if (invincible) {

                m_invincibleTimer -= Time.fixedDeltaTime;
                // Particles stop once 0.4 seconds remain, and at zero the setter turns
                // invincibility off.
                if (m_invincibleTimer <= 0.4f) { invincibleParticle = false; }

                if (m_invincibleTimer <= 0f) invincible = false;
            }
        }

        void AddTailElements(int count)
        {
            for (int i = 0; i < count; i++) {
                TailElement t;

                if (m_tail.Count == 0) {
                    t = Instantiate(m_tailElementPrefab, m_headPosition, Quaternion.identity);
                } else {
                    // A new ball starts distBetweenBalls behind the last one along the player's
                    // backward axis, and FixedUpdate then moves it onto the path.
                    t = Instantiate(m_tailElementPrefab, m_tail[m_tail.Count - 1].transform.position - transform.forward * distBetweenBalls, Quaternion.identity);
                }

                m_tail.Add(t);
            }
        }

        /// <summary>
        /// The label and death check update before the matching balls are added; during play, an
        /// animation ripples along up to 20 balls.
        /// </summary>
        public void AddLife(int value)
        {
            life += value;
            AddTailElements(value);

            if (m_playing) {

                StartCoroutine(PlayAnimationAlongSnake("TakeLife"));
            }
        }

        public void ActivateSpeedEffect()
        {
            m_speedFxEmisionModule.enabled = true;
        }

        IEnumerator PlayAnimationAlongSnake(string triggerName)
        {
            for (int i = 0; i < Mathf.Min(20, m_tail.Count); i++) {
                m_tail[i].PlayAnimation(triggerName);
                // The delay between balls is 0.02 seconds at base speed and shrinks in proportion
                // as speed rises.
                yield return new WaitForSeconds(0.02f / (speed / GameManager.config.game.player.baseSpeed));
            }
        }

        /// <summary>
        /// Hides the hit ball at once and waits a third of the block time. Over the remaining two
        /// thirds it shrinks m_fakeDist to zero, then removes the ball and re-enables damage.
        /// Example: with no prior pushing, blockTime is 0.5 / 5 = 0.1 s, giving about 0.033 s of
        /// wait and 0.067 s of shrinking.
        /// </summary>
        IEnumerator Block()
        {
            m_canTakeDamage = false;
            m_tail[0].gameObject.SetActive(false);

            float blockTime = Mathf.Max(Time.fixedDeltaTime, 0.5f / Mathf.Max(5f, 1f + m_blockedTime * 10f));
            yield return new WaitForSeconds(blockTime / 3f);

            blockTime *= 2f/3f;

            float time = blockTime;

            // Extra roll distance per step while the gap closes, read in FixedUpdate.
            m_deathDistance = distBetweenBalls / blockTime * Time.fixedDeltaTime * 2f;

            while(time > 0f)
            {
                time -= Time.fixedDeltaTime;
                m_fakeDist = distBetweenBalls / blockTime * time;
                yield return new WaitForFixedUpdate();
            }

            Destroy(m_tail[0].gameObject);
            m_tail.RemoveAt(0);

            m_deathDistance = 0f;
            m_fakeDist = distBetweenBalls;

            m_canTakeDamage = true;
        }

        /// <summary>
        /// Draws the current limits in the editor as short ticks at min and max, joined by a line
        /// at the floor height.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;

            Gizmos.DrawLine(transform.position + transform.right * m_xLimitMin + transform.up * m_yLimitMin - transform.forward * 0.25f, transform.position + transform.right * m_xLimitMin + transform.up * m_yLimitMin + transform.forward * 0.25f);
            Gizmos.DrawLine(transform.position + transform.right * m_xLimitMax + transform.up * m_yLimitMin - transform.forward * 0.25f, transform.position + transform.right * m_xLimitMax + transform.up * m_yLimitMin + transform.forward * 0.25f);
            Gizmos.DrawLine(transform.position + transform.right * m_xLimitMin + transform.up * m_yLimitMin, transform.position + transform.right * m_xLimitMax + transform.up * m_yLimitMin);
        }

    }
}
