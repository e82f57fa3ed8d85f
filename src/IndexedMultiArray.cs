/*
 * Stores a width-by-height grid in one flat row-major array. Reads outside the grid return
 * default(T), and writes outside it are logged and dropped, so callers can probe past the edges
 * without exceptions.
 */
using System;
using UnityEngine;

    public class IndexedMultiArray<T>
    {
        int a_width;
        int a_height;
        T[] items;
        public IndexedMultiArray(int width, int height)
        {
            this.a_width = width;
            this.a_height = height;
            this.items = new T[width * height];
        }
        
        public int width
        { 
            get { return a_width; }
        }
        
        public int height
        {
            get{ return a_height; }
        }
        
        public T GetItemAt(int x, int y)
        {
            if ((x < 0) || (y < 0) || (x >= width) || (y >= height))
            {
                return default(T);
            }
            int index = GetIndexFor(x, y);

            if (index >= items.Length)
            {
                Debug.LogWarning("Index out of bounds: " + x + "," + y + ": " + width + "," + height);
                return default(T);
            }
            return items[index];
            
        }

        public void SetItemAt(int x, int y, T item)
        {
            if ((x < 0) || (y < 0) || (x >= width) || (y >= height))
            {
                Debug.Log("Out of bounds: " + x + "," + y + " for: " + width + "," + height);
                return;
            }

            int index = GetIndexFor(x, y);
            items[index] = item;
        }

        /// <summary>
        /// Row-major: in a 4-wide grid, (1, 2) maps to 2 * 4 + 1 = 9.
        /// </summary>
        int GetIndexFor(int x, int y)
        {
            return y * width + x;
        }

    }
