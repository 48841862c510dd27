/*
 * Counts interactions in steps and logs a report each time the running count lands on a multiple
 * of ten. Update adds up the seconds elapsed, and Report prints that time with the count and the
 * sum of 1 through count. Spinner turns its target about the Y axis at speed degrees per second.
 */
using UnityEngine;

namespace Example
{
    /// <summary>Counts interactions and reports every tenth one.</summary>
    public class Counter : MonoBehaviour
    {
        public int step = 1;
        [SerializeField] private string label = "clicks";
        private int count;
        private float elapsed;

        void Start()
        {
            count = 0;
            Debug.Log("Counter ready: " + label);
        }

        void Update()
        {
            elapsed += Time.deltaTime;
        }

        void Interact()
        {
            count += step;
            if (IsMilestone(count))
            {
                Report();
            }
        }

        public void Report()
        {
            int total = 0;
            // For a count of 10, the loop adds 1 through 10 and gets 55. A count of zero or below
            // skips the loop, and the sum stays 0.
            for (int i = 1; i <= count; i++)
            {
                total += i;
            }
            Debug.Log(label + ": " + count + " (sum " + total + ") after " + elapsed + "s");
        }

        private bool IsMilestone(int value)
        {
            return value % 10 == 0;
        }
    }

    /// <summary>Turns the object it is given a little every frame.</summary>
    public class Spinner : MonoBehaviour
    {
        public Transform target;
        public float speed = 90f;

        void Update()
        {
            target.Rotate(0f, speed * Time.deltaTime, 0f);
        }
    }
}
