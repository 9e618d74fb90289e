// Working replacement of the maker's toolkit, called members only: a bag drawn from at random without replacement.
using System;
using System.Collections.Generic;

namespace BGC.DataStructures.Generic
{
    public class DepletableBag<T>
    {
        private readonly Random randomizer;
        private readonly List<T> allValues = new List<T>();
        private readonly List<T> availableValues = new List<T>();

        /// <summary>When the bag is empty, PopNext first refills it with every value ever added.</summary>
        public bool AutoRefill { get; set; }

        /// <summary>Values still available.</summary>
        public int Count => availableValues.Count;

        public DepletableBag(Random randomizer)
        {
            this.randomizer = randomizer;
        }

        public void Add(T value)
        {
            allValues.Add(value);
            availableValues.Add(value);
        }

        /// <summary>Removes and returns a random available value.</summary>
        public T PopNext()
        {
            if (availableValues.Count == 0 && AutoRefill)
            {
                availableValues.AddRange(allValues);
            }

            if (availableValues.Count == 0)
            {
                throw new InvalidOperationException("DepletableBag is empty.");
            }

            int index = randomizer.Next(availableValues.Count);
            T value = availableValues[index];
            availableValues[index] = availableValues[availableValues.Count - 1];
            availableValues.RemoveAt(availableValues.Count - 1);
            return value;
        }

        /// <summary>Makes a popped value available again.</summary>
        public void ReplenishValue(T value) => availableValues.Add(value);
    }
}
