// Заглушка сервиса полезных нагрузок производителя: клиент и локальная замена его сервера.
// Хранит каждую нагрузку под её ключом, пока не истечёт срок Expiration (в минутах).
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Clients.Payload.Interfaces;
using Clients.Payload.Models;

namespace Clients.Payload.Models
{
    public class SetPayloadModel
    {
        /// <summary>
        /// Срок хранения, в минутах.
        /// </summary>
        public int Expiration { get; set; }

        public object Payload { get; set; }
    }
}

namespace Clients.Payload.Interfaces
{
    public interface IPayloadClient
    {
        /// <summary>
        /// Сохраняет нагрузку под ключом; null, если это не удалось.
        /// </summary>
        Task<SetPayloadModel> SetInfoAsync(string key, SetPayloadModel model);
    }
}

namespace Clients.Payload
{
    public sealed class PayloadClient : IPayloadClient
    {
        private readonly ConcurrentDictionary<string, (SetPayloadModel Model, DateTime ExpiresAt)> _payloads = new();

        public Task<SetPayloadModel> SetInfoAsync(string key, SetPayloadModel model)
        {
            var now = DateTime.UtcNow;
            var stored = _payloads.AddOrUpdate(key,
                _ => (model, now.AddMinutes(model.Expiration)),
                (_, old) => old.ExpiresAt <= now ? (model, now.AddMinutes(model.Expiration)) : old);

            // Ключ, занятый действующей нагрузкой, повторно не выдаётся.
            return Task.FromResult(ReferenceEquals(stored.Model, model) ? model : null);
        }
    }
}
