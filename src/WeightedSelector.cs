/*
 * A dictionary of integer weights that picks a key at random with probability proportional to its
 * weight. Keys are kept in insertion order in a list beside the dictionary, and _totalValue tracks
 * their weight sum so ChooseElement can walk cumulative thresholds. A null key stands for a
 * default frequency, a share of the range that yields default(TKey) when drawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeightedSelector<TKey> : IDictionary<TKey, int>
{
    /// <summary>
    /// Sum of all key weights, kept in step by Add, Remove and Clear; it excludes the default
    /// frequency.
    /// </summary>
    private int _totalValue;
    private int _defaultFreq;

    public int TotalValue
    {
        get
        {
            return _totalValue + _defaultFreq;
        }
    }

    public TKey ChooseElement()
    {
        return ChooseElement(Random.Range(0.0f, 1.0f));
    }

    public TKey ChooseElement(double random)
    {
        if (random < 0 || random > 1)
        {
            throw new System.Exception("ChooseElement expects a value between 0-1");
        }

        int threshold = 0;
        // Example: weights A 2, B 3 and default 5 total 10; a draw of 0.4 scales to 4 and lands on
        // B at threshold 5, while 0.7 scales to 7, passes every key and returns default(TKey).
        double ran = random * (_totalValue + _defaultFreq);
        foreach (TKey tKey in _list)
        {
            threshold += _dictionary[tKey];
            if (ran < threshold)
            {
                return tKey;
            }
        }

        return default(TKey);
    }

    private Dictionary<TKey, int> _dictionary = new Dictionary<TKey, int>();
    private List<TKey> _list = new List<TKey>();

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    public void Add(TKey key, int value)
    {
        if (key == null)
        {
            throw new System.Exception("Null keys not supported.");
        }
        _dictionary.Add(key, value);
        _list.Add(key);
        _totalValue += value;
    }

    public void SetDefaultFrequency(int freq)
    {
        _defaultFreq = freq;
    }

    public bool Remove(TKey key)
    {
        if (key == null)
        {
            throw new System.Exception("Key cannot be null");
        }

        _list.Remove(key);
        if (_dictionary.ContainsKey(key))
        {
            _totalValue -= _dictionary[key];
            _dictionary.Remove(key);
            return true;
        }
        return false;
    }

    public bool TryGetValue(TKey key, out int value)
    {
        return _dictionary.TryGetValue(key, out value);
    }

    public void Add(KeyValuePair<TKey, int> item)
    {
        Add(item.Key, item.Value);
    }

    /// <summary>
    /// The default frequency is left as it was.
    /// </summary>
    public void Clear()
    {
        _dictionary.Clear();
        _list.Clear();
        _totalValue = 0;
    }

    public bool Contains(KeyValuePair<TKey, int> item)
    {
        return ((ICollection<KeyValuePair<TKey, int>>)_dictionary).Contains(item);
    }

    public void CopyTo(KeyValuePair<TKey, int>[] array, int arrayIndex)
    {
        ((ICollection<KeyValuePair<TKey, int>>)_dictionary).CopyTo(array, arrayIndex);
    }

    public bool Remove(KeyValuePair<TKey, int> item)
    {
        // Removes only when both key and weight match.
        return Contains(item) && Remove(item.Key);
    }

    public IEnumerator<KeyValuePair<TKey, int>> GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    public int this[TKey key]
    {
        get
        {
            if (key == null)
            {
                return _defaultFreq;
            }
            return _dictionary[key];
        }
        // Setting a key removes and re-adds it, updating the total and moving the key to the end
        // of the order; a null key sets the default frequency instead.
        set
        {
            if (key == null)
            {
                SetDefaultFrequency(value);
                return;
            }
            Remove(key);
            Add(key, value);
        }
    }

    public ICollection<TKey> Keys { get { return _dictionary.Keys; } }
    public ICollection<int> Values { get { return _dictionary.Values; } }

    public int Count { get { return _dictionary.Count; } }
    public bool IsReadOnly { get { return ((ICollection<KeyValuePair<TKey, int>>)_dictionary).IsReadOnly; } }
}
