/*
 * A bounded FIFO built on ConcurrentQueue that discards its oldest items once a maximum count is
 * passed. The first time an overflow happens, it logs and, if built with an overflow code, raises
 * a notice. When the element type is byte[], it can also gather incoming bytes into fixed-size
 * blocks. InitTempBuffer sets the block size, SetTempBuffer splits input across blocks and
 * enqueues each full one, and ApplyTempBuffer flushes the partly filled last block. Consumers take
 * items with DequeueData or PeekData, or copy them all with GetAllData.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VRRS100.Logic.Sys;

namespace VRRS100.Logic.Sys
{
    public class RingBuffer<T> : IEnumerable<T>
    {
        /// <summary>
        /// QUEUE 최대치 초기값
        /// </summary>
        private int INIT_MAX_QUEUE_COUNT = 50;

        /// <summary>
        /// QUEUE 객체
        /// </summary>
        private readonly ConcurrentQueue<T> _queue;

        /// <summary>
        /// 名前
        /// </summary>
        private string _name;

        /// <summary>
        /// 통지 객체
        /// </summary>
        private Notification _notification;

        /// <summary>
        /// バッファオーバーフロー通知コード
        /// </summary>
        private Notification.TypeNotificationCode _overflowCode;

        /// <summary>
        /// QUEUE 최대치
        /// </summary>
        private int _max;

        /// <summary>
        /// 임시 버퍼
        /// </summary>
        private byte[] _tempBuffer;

        /// <summary>
        /// Number of bytes already written into _tempBuffer. After each SetTempBuffer it stays
        /// below the block size, because a block that fills is enqueued and this returns to 0.
        /// </summary>
        private int _tempOffset;

        /// <summary>
        /// QUEUE 비어있음 체크
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (_queue == null) return true;

                return _queue.IsEmpty;
            }
        }

        /// <summary>
        /// 큐 카운트
        /// </summary>
        public int Count
        {
            get
            {
                if (_queue == null) return 0;

                return _queue.Count;
            }
        }

        /// <summary>
        /// 큐 최대치 체크
        /// </summary>
        public bool IsMax
        {
            get
            {
                if (_queue == null) return true;

                // True once Count reaches _max. With _max 50 it is true at 50 items, yet
                // EnqueueData still accepts a 51st and drops the oldest.
                if (_queue.Count >= _max)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 버퍼 오버플로우 발생 플래그
        /// </summary>
        public bool BufferOverflow { get; private set; }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="name">이름</param>
        public RingBuffer(string name)
        {
            _queue = new ConcurrentQueue<T>();
            _name = name;
            _notification = null;
            _max = INIT_MAX_QUEUE_COUNT;
            _tempBuffer = null;
            _tempOffset = 0;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="name">이름</param>
        /// <param name="max">최대치</param>
        public RingBuffer(string name, int max)
        {
            _queue = new ConcurrentQueue<T>();
            _name = name;
            _notification = null;

            // A max of zero or less falls back to INIT_MAX_QUEUE_COUNT, 50.
            if (max > 0)
            {
                _max = max;
            }
            else
            {
                _max = INIT_MAX_QUEUE_COUNT;
            }

            _tempBuffer = null;
            _tempOffset = 0;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="name">이름</param>
        /// <param name="max">최대치</param>
        /// <param name="overflow">오버플로우 통지</param>
        public RingBuffer(string name, int max, Notification.TypeNotificationCode overflow)
        {
            _queue = new ConcurrentQueue<T>();
            _name = name;
            // Only this constructor creates a Notification, so only buffers built with an overflow
            // code raise a notice; the other two only log.
            _notification = new Notification();
            _overflowCode = overflow;

            if (max > 0)
            {
                _max = max;
            }
            else
            {
                _max = INIT_MAX_QUEUE_COUNT;
            }

            _tempBuffer = null;
            _tempOffset = 0;
        }

        /// <summary>
        /// 큐 데이터 쓰기
        /// </summary>
        /// <param name="item">큐에 추가할 아이템</param>
        public void EnqueueData(T item)
        {
            T data;
            bool overflow = false;

            // The new item always goes in first, then the oldest items are dropped until Count is
            // back at _max, so the newest data is kept.
            _queue.Enqueue(item);

            while (_queue.Count > _max)
            {
                overflow = true;
                if (!_queue.TryDequeue(out data))
                {
                    break;
                }
            }

            // The log entry and the notice fire only on the change from no overflow to overflow.
            // BufferOverflow then records this call's result. With _max 50, the 51st item reports,
            // the 52nd drops silently, and once an enqueue again drops nothing, the next overflow
            // reports again.
            if (overflow)
            {
                if (!BufferOverflow)
                {
                    if (_name != null)
                    {
                        // ログ
                        Log.WriteLog(string.Format("バッファオーバーフロー。{0}", _name), Log.TypeNLog.Error);
                    }

                    if (_notification != null)
                    {
                        // 통지
                        _notification.WriteNotification(_overflowCode, null);
                    }
                }
            }

            BufferOverflow = overflow;
        }

        /// <summary>
        /// 큐 데이터 읽고 지우기
        /// </summary>
        /// <param name="data">읽은 데이터 저장 인수</param>
        /// <returns></returns>
        public bool DequeueData(out T data)
        {
            return _queue.TryDequeue(out data);
        }

        /// <summary>
        /// 큐 데이터 읽기
        /// </summary>
        /// <param name="data">읽은 데이터 저장 인수</param>
        /// <returns></returns>
        public bool PeekData(out T data)
        {
            return _queue.TryPeek(out data);
        }

        /// <summary>
        /// 큐 모든 데이터 취득
        /// </summary>
        /// <returns>배열 데이터</returns>
        public T[] GetAllData()
        {
            return _queue.ToArray();
        }

        /// <summary>
        /// 큐 초기화
        /// </summary>
        /// <returns>true OK</returns>
        public bool Clear()
        {
            while (!(_queue.IsEmpty))
            {
                T data;
                // TryDequeue can fail after IsEmpty was false if another consumer drained the
                // queue in between; Clear then returns false.
                if (!(_queue.TryDequeue(out data)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 임시 버퍼 초기화
        /// </summary>
        /// <param name="size">버퍼사이즈</param>
        /// <returns>true OK</returns>
        public bool InitTempBuffer(int size)
        {
            // バッファの型がbyte[]のみ
            if (typeof(T) == typeof(byte[]))
            {
                // Replaces any earlier block and discards bytes it held that were not yet applied.
                // A size of zero or less keeps the old buffer and returns false.
                if (size > 0)
                {
                    _tempBuffer = new byte[size];
                    _tempOffset = 0;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 임시 버퍼에 큐 모든 데이터 취득
        /// </summary>
        /// <param name="buffer">데이터</param>
        /// <param name="size">데이터 길이</param>
        /// <returns></returns>
        public bool SetTempBuffer(byte[] buffer, int size)
        {
            // バッファの型がbyte[]のみ
            if (typeof(T) != typeof(byte[]))
            {
                return false;
            }

            if (_tempBuffer == null || _tempBuffer.Length == 0)
            {
                return false;
            }

            if (buffer == null || buffer.Length < size)
            {
                return false;
            }

            try
            {
                int copySize;
                int bufferSize = _tempBuffer.Length;   // 임시 버퍼 사이즈
                int offset = 0;

                // 임시 버퍼가 가득 참
                if (_tempOffset + size > bufferSize && _tempOffset != 0)
                {
                    copySize = bufferSize - _tempOffset;

                    Array.Copy(buffer, 0, _tempBuffer, _tempOffset, copySize);
                    EnqueueData((T)(object)_tempBuffer);
                    _tempOffset = 0;
                    // The full array itself is enqueued and a fresh array takes its place, so the
                    // queued block is never written again.
                    _tempBuffer = new byte[bufferSize];

                    offset += copySize;
                    size -= copySize;
                }

                // 보낼수 있는 블록의 반복
                for (int loop = 0; loop < size / bufferSize; loop++)
                {
                    copySize = bufferSize - _tempOffset;

                    Array.Copy(buffer, offset, _tempBuffer, _tempOffset, copySize);
                    EnqueueData((T)(object)_tempBuffer);
                    _tempOffset = 0;
                    _tempBuffer = new byte[bufferSize];

                    offset += copySize;
                }

                // 남은 블록 취급.
                copySize = size % bufferSize;
                if (copySize > 0)
                {
                    Array.Copy(buffer, offset, _tempBuffer, _tempOffset, copySize);
                    _tempOffset += copySize;

                    // 문제 블록 크기의 경우 큐에 추가
                    if (_tempOffset == bufferSize)
                    {
                        EnqueueData((T)(object)_tempBuffer);
                        _tempOffset = 0;
                        _tempBuffer = new byte[bufferSize];
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// 임시 버퍼 반영
        /// </summary>
        /// <returns>true OK</returns>
        public bool ApplyTempBuffer()
        {
            // バッファの型がbyte[]のみ
            if (typeof(T) != typeof(byte[]))
            {
                return false;
            }

            if (_tempBuffer == null || _tempBuffer.Length == 0)
            {
                return false;
            }

            // 余っているブロックがない場合
            if (_tempOffset == 0)
            {
                // With nothing held, there is nothing to flush and nothing is enqueued.
                return true;
            }

            byte[] data;
            int bufferSize = _tempBuffer.Length;

            // The partial block goes out as a new array trimmed to the bytes held, so the last
            // queued item can be shorter than the block size.
            data = new byte[_tempOffset];
            Array.Copy(_tempBuffer, 0, data, 0, _tempOffset);
            EnqueueData((T)(object)data);
            _tempOffset = 0;
            _tempBuffer = new byte[bufferSize];

            return true;
        }

        /// <summary>
        /// 列挙子を取得する
        /// </summary>
        /// <returns>列挙子</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // ConcurrentQueue's enumerator is a moment-in-time snapshot, so items added or removed
            // during enumeration are not seen.
            return (_queue.GetEnumerator());
        }

        /// <summary>
        /// IEnumerableの実装
        /// </summary>
        /// <returns>列挙子</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (_queue.GetEnumerator());
        }
    }
}
